/*
 * Runs the course player end to end and in part. The scenario tests start the app, wait until the
 * home page's preheat has fetched the course's morton.json, and press the recommended unit's start
 * button. They then answer through widget paths and check the tree, the log and the report
 * requests. Each report carries events with eventType, sourceId and sourceType, and each answer is
 * serialised as a string inside them, hence the escaped quotes in the checks. The last tests build
 * player objects directly and check how answers are judged, how video qualities pick files and how
 * event types are named.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Dravilix.Morton3D.Player;
using FairyGUI;
using LitJson;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// The 3D course player: the recommended unit's course (its package laid in by the home page's
    /// preheat) run from the home page to its questions, their answers and the unit's end; its
    /// scene menu; a video lesson; a custom photo question; the rules the answers and the reports
    /// rest on.
    /// </summary>
    public class CoursePlayerTests
    {
        /// <summary>
        /// Start is a whole command; the other constants are paths that get "click " or "type "
        /// prepended. Under Options on the first question, child #3 reports option sequence "1" and
        /// child #4 reports sequence "2".
        /// </summary>
        private const string Start = "click HomepageView.Universal/root/contentList/n0/recommend/btnStart";
        private const string Question = "PopupQuestion.Morton/PopupQuestion";
        private const string Options = Question + "/canvas/content/ExamQuestionTemplete";
        /// <summary>
        /// Scenes ends with a slash, so "#0" or "#1" appended to it picks a scene item by position.
        /// </summary>
        private const string Scenes = "PopupScratchJumpScene.Main/PopupScratchJumpScene/sceneJumpers/SceneList/";

        [Fact]
        public void TheRecommendedUnitsCourseOfTwoCheckpointsRunsFromTheHomePageToItsFirstQuestion()
        {
            using (var app = new AppRun("player"))
            {
                app.Start();
                app.SignIn();
                // Waiting for morton.json first makes sure the preheat has laid the package in
                // before the unit is started.
                app.WaitForRequest("GET cdn.example /course/601/morton.json");
                app.Do(Start);

                // The longer wait of 90 covers loading the stage; at this point the second
                // question's stem must not be showing yet.
                string tree = app.WaitFor("txtStem [GTextField] \"Which planet is nearest to the Sun?\"", 90);
                Assert.Contains("  Stage.Morton [", tree);
                Assert.Contains("EQOption_auto [GButton] \"Mercury\"", tree);
                Assert.DoesNotContain("What is the Sun?", tree);
                Assert.Contains(app.Requests, r => r.StartsWith("POST room.eduapp.example /live-service/v2/gwpub/course/unit-item-fetch ") && r.Contains("\"unitId\":501"));
                // Only the first checkpoint, 101, has begun; no begin event has been sent for 102.
                Assert.Contains(app.Requests, r => r.Contains("{\"eventType\":\"begin\",\"sourceId\":101,\"sourceType\":\"calculBoard\""));
                Assert.DoesNotContain(app.Requests, r => r.Contains("\"sourceId\":102,\"sourceType\":\"calculBoard\""));

                // The stage's tip button shows the question's own tips.
                app.Do("click Stage.Morton/gui/questionButtons/btnAILearn/btnAI");
                app.Do("click Stage.Morton/gui/questionButtons/btnAILearn/btnTip");
                string tip = app.WaitFor("PopupAuxiliaryTip.Morton [");
                Assert.Contains("progress [GTextField] \"1/1\"", tip);

                // The question's hints from the server: the one it names closed (9002, listed first) never fires.
                app.WaitForOutput("\"context_tipNum\":9001");
                Assert.DoesNotContain("\"context_tipNum\":9002", app.Output);
                // Both prompt requests name project 1001, classId 0 and unit 501.
                Assert.Contains(app.Requests, r => r.StartsWith("GET crm.eduapp.example /crm-teaching-preparation/v1/prompt/api/project/1001/closedMortonPrompt?userId=10001&classId=0&unitId=501 "));
                Assert.Contains(app.Requests, r => r.StartsWith("GET api.eduapp.example /einstein-logic/v1/projectPrompt/project/1001?userId=10001&classId=0&unitId=501 "));
            }
        }

        [Fact]
        public void TheSceneMenuListsBothScenesOfTheCourseAndJumpsToTheOneClicked()
        {
            using (var app = new AppRun("player"))
            {
                // A course of two scenes, both unlocked (tests/data/player-scenes): the player
                // resumes on the second.
                AppRun.Copy(Path.Combine(AppRun.Root, "tests", "data", "player-scenes"), app.Data);
                app.Start();
                app.SignIn();
                app.WaitForRequest("GET cdn.example /course/601/morton.json");
                app.Do(Start);
                app.WaitFor("txtStem [GTextField] \"What is the Sun?\"", 90);

                // The menu's second item is made from the first one's resourceURL.
                app.Do("click Stage.Morton/gui/btnMenu");
                // The menu shows both scene names; item #0 leads to the scene with the planets
                // question.
                string menu = app.WaitFor("itemName [GTextField] \"The Sun\"");
                Assert.Contains("itemName [GTextField] \"The star map\"", menu);
                app.Do("click " + Scenes + "#0");
                string first = app.WaitFor("txtStem [GTextField] \"Which planet is nearest to the Sun?\"");
                // Jumping closes the menu, and a begin event with sourceId 2 and type scene is
                // reported.
                Assert.DoesNotContain("PopupScratchJumpScene.Main", first);
                app.WaitForRequest("{\"eventType\":\"begin\",\"sourceId\":2,\"sourceType\":\"scene\"");

                // From the first scene, a click on the second item jumps back there.
                app.Do("click Stage.Morton/gui/btnMenu");
                // The two leading spaces match the menu window itself at top-level indent.
                string again = app.WaitFor("  PopupScratchJumpScene.Main [");
                Assert.Contains("itemName [GTextField] \"The star map\"", again);
                Assert.Contains("itemName [GTextField] \"The Sun\"", again);
                app.Do("click " + Scenes + "#1");
                app.WaitFor("txtStem [GTextField] \"What is the Sun?\"");
            }
        }

        [Fact]
        public void AWrongAnswerShowsItsFeedbackARightOneGoesOnAndTheUnitsEndSubmitsItsResult()
        {
            using (var app = new AppRun("player"))
            {
                app.Start();
                app.SignIn();
                app.WaitForRequest("GET cdn.example /course/601/morton.json");
                app.Do(Start);
                app.WaitFor("txtStem [GTextField] \"Which planet is nearest to the Sun?\"", 90);

                // Option #3 is wrong on the first question and brings up the image feedback.
                app.Do("click " + Options + "/#3");
                app.Do("click " + Question + "/btnSubmit");
                string feedback = app.WaitFor("PopupImageFeedback.Morton [");
                Assert.Contains("text [GTextField] \"Look again: it is the smallest planet.\"", feedback);
                app.Do("click PopupImageFeedback.Morton/PopupImageFeedback/btnOk");
                // The tree is read at once after OK, with no wait: the popup is already gone and
                // the same question is still asked.
                string again = app.Tree();
                Assert.DoesNotContain("PopupImageFeedback.Morton", again);
                Assert.Contains("txtStem [GTextField] \"Which planet is nearest to the Sun?\"", again);

                // Option #4 is right and moves to the second question, whose AI button is hidden.
                // On that question #3 is the right option and ends the unit.
                app.Do("click " + Options + "/#4");
                app.Do("click " + Question + "/btnSubmit");
                string second = app.WaitFor("txtStem [GTextField] \"What is the Sun?\"");
                Assert.Contains("btnAILearn [GButton] hidden", second);
                app.Do("click " + Options + "/#3");
                app.Do("click " + Question + "/btnSubmit");
                app.WaitFor("  PopupUnitFinish.Morton [");

                // The end events of question 1001 include the wrong try, sequence "1" with isRight
                // 0, and the right one, sequence "2" with isRight 1.
                string[] firstAnswers = app.Requests.Where(r => r.Contains("{\"eventType\":\"end\",\"sourceId\":1001,\"sourceType\":\"question\"")).ToArray();
                Assert.Contains(firstAnswers, r => r.Contains("\\\"answer\\\":[{\\\"type\\\":\\\"sequence\\\",\\\"data\\\":[\\\"1\\\"]") && r.Contains("\\\"isRight\\\":0"));
                Assert.Contains(firstAnswers, r => r.Contains("\\\"answer\\\":[{\\\"type\\\":\\\"sequence\\\",\\\"data\\\":[\\\"2\\\"]") && r.Contains("\\\"isRight\\\":1"));
                // The end event of chapter 701 carries state 1 inside its escaped payload.
                string chapterEnd = app.WaitForRequest("{\"eventType\":\"end\",\"sourceId\":701,\"sourceType\":\"chapter\"");
                Assert.Contains("\\\"state\\\":1", chapterEnd);

                // Going back from the finish popup returns to the home page, with the stage and
                // the popup both removed.
                app.Do("click PopupUnitFinish.Morton/PopupUnitFinish/content/btnBack");
                string home = app.WaitFor("  HomepageView.Universal [");
                Assert.DoesNotContain("PopupUnitFinish.Morton", home);
                Assert.DoesNotContain("Stage.Morton", home);
            }
        }

        [Fact]
        public void ACheckpointWhoseQuestionLeadsBackToItsStartAsksItOnceAndGoesOn()
        {
            using (var app = new AppRun("player"))
            {
                // The first checkpoint's question has an edge back to the checkpoint's start.
                string path = Path.Combine(app.Data, "course", "601", "morton.json");
                string course = File.ReadAllText(path);
                // The first "edges": [ after the cp-planets key is that checkpoint's edge list.
                // The new edge is inserted at its start and leads node 2 back to node 1.
                int edges = course.IndexOf("\"edges\": [", course.IndexOf("\"checkpointKey\": \"cp-planets\"")) + "\"edges\": [".Length;
                File.WriteAllText(path, course.Insert(edges, "{\"source\": 2, \"target\": 1, \"label\": \"\"},"));
                string checklist = Path.Combine(app.Data, "course", "601", "checklist");
                // The listed size, 5503, is replaced by the edited file's length so that the
                // checklist agrees with the served file again; its hash is left unchanged.
                File.WriteAllText(checklist, File.ReadAllText(checklist).Replace("\"size\": 5503", "\"size\": " + new FileInfo(path).Length));

                app.Start();
                app.SignIn();
                app.WaitForRequest("GET cdn.example /course/601/morton.json");
                app.Do(Start);
                app.WaitFor("txtStem [GTextField] \"Which planet is nearest to the Sun?\"", 90);
                // After the right answer the second question appears, so the back edge does not
                // make the first question be asked again.
                app.Do("click " + Options + "/#4");
                app.Do("click " + Question + "/btnSubmit");
                app.WaitFor("txtStem [GTextField] \"What is the Sun?\"");
            }
        }

        [Fact]
        public void AWrongAnswerWithAVideoFeedbackPlaysTheVideoToItsEndBeforeTheQuestionComesBack()
        {
            using (var app = new AppRun("player"))
            {
                app.Start();
                app.SignIn();
                app.WaitForRequest("GET cdn.example /course/601/morton.json");
                app.Do(Start);
                app.WaitFor("txtStem [GTextField] \"Which planet is nearest to the Sun?\"", 90);
                // #4 is right on the first question but wrong on the second, where it brings up
                // the video feedback.
                app.Do("click " + Options + "/#4");
                app.Do("click " + Question + "/btnSubmit");
                app.WaitFor("txtStem [GTextField] \"What is the Sun?\"");

                app.Do("click " + Options + "/#4");
                app.Do("click " + Question + "/btnSubmit");
                app.WaitFor("  PopupVideoFeedback.Morton [");
                app.WaitForRequest("GET cdn.example /video/sun.mp4");
                // The time label reading 00:03/00:03 shows the video has played to its end before
                // OK is clicked.
                app.WaitFor("labTime [GTextField] \"00:03/00:03\"");
                app.Do("click PopupVideoFeedback.Morton/PopupVideoFeedback/btnOk");

                // The tree is read straight after OK: the question is back and the unit has not
                // finished.
                string tree = app.Tree();
                Assert.DoesNotContain("PopupVideoFeedback.Morton", tree);
                Assert.Contains("txtStem [GTextField] \"What is the Sun?\"", tree);
                Assert.DoesNotContain("PopupUnitFinish.Morton", tree);
            }
        }

        [Fact]
        public void ADialogueAndATitleLeadToATypedBlankJudgedByItsAnswersAndARightOneGoesOnToADragQuestion()
        {
            using (var app = new AppRun("player-questions"))
            {
                app.Start();
                app.SignIn();
                app.WaitForRequest("GET cdn.example /course/601/morton.json");
                app.Do(Start);
                // Dialogue lines come first, and btnReturn advances them. After the last line the
                // end of dialog 103 is reported and the typed question shows.
                string line = app.WaitFor("txtContent [GRichTextField] \"Welcome to the star map!\"", 90);
                Assert.Contains("txtWho [GTextField] \"Guide\"", line);
                Assert.DoesNotContain("PopupQuestion.Morton", line);
                app.Do("click Stage.Morton/dialogue/default/btnReturn");
                app.WaitFor("txtContent [GRichTextField] \"Let us begin with the planets.\"");
                app.Do("click Stage.Morton/dialogue/default/btnReturn");
                app.WaitForRequest("{\"eventType\":\"end\",\"sourceId\":103,\"sourceType\":\"dialog\"");
                string tree = app.WaitFor("txtStem [GTextField] \"Which planet is nearest to the Sun? Type its name.\"");
                // A typed blank shows a text input together with the title "The planets".
                Assert.Contains("QTextInput [GLabel]", tree);
                Assert.Contains("[GTextField] \"The planets\"", tree);

                // Text is typed into the input's title field; "Venus" is judged wrong and shows
                // the image feedback.
                app.Do("type " + Options + "/QTextInput/title Venus");
                app.Do("click " + Question + "/btnSubmit");
                string feedback = app.WaitFor("PopupImageFeedback.Morton [");
                Assert.Contains("text [GTextField] \"Look again: it is the smallest planet.\"", feedback);
                app.Do("click PopupImageFeedback.Morton/PopupImageFeedback/btnOk");

                // The lower-case "mercury" is judged right and moves on to the drag question. That
                // question draws three drag containers, and the title is gone.
                app.Do("type " + Options + "/QTextInput/title mercury");
                app.Do("click " + Question + "/btnSubmit");
                string drag = app.WaitFor("txtStem [GTextField] \"Drag the Moon onto the Earth's orbit.\"");
                Assert.Equal(3, drag.Split('\n').Count(l => l.Contains("DragObjectContainer [GComponent]")));
                Assert.DoesNotContain("\"The planets\"", drag);

                // Both tries at question 1001 are reported with type input and the typed text:
                // Venus with isRight 0 and mercury with isRight 1. Question 1002 then begins.
                string[] answers = app.Requests.Where(r => r.Contains("{\"eventType\":\"end\",\"sourceId\":1001,\"sourceType\":\"question\"")).ToArray();
                Assert.Contains(answers, r => r.Contains("\\\"answer\\\":[{\\\"type\\\":\\\"input\\\",\\\"data\\\":[\\\"Venus\\\"]") && r.Contains("\\\"isRight\\\":0"));
                Assert.Contains(answers, r => r.Contains("\\\"answer\\\":[{\\\"type\\\":\\\"input\\\",\\\"data\\\":[\\\"mercury\\\"]") && r.Contains("\\\"isRight\\\":1"));
                app.WaitForRequest("{\"eventType\":\"begin\",\"sourceId\":1002,\"sourceType\":\"question\"");
            }
        }

        [Fact]
        public void ACustomPhotoQuestionUploadsThePickedPhotoAndCommitsItForReview()
        {
            using (var app = new AppRun("player-custom"))
            {
                // HOTFIX_OPEN_FILE is set to sky.png in the data folder before Start and is
                // cleared in finally, so it cannot leak into other tests run in the same process.
                Environment.SetEnvironmentVariable("HOTFIX_OPEN_FILE", Path.Combine(app.Data, "sky.png"));
                try
                {
                    app.Start();
                    app.SignIn();
                    app.WaitForRequest("GET cdn.example /course/601/morton.json");
                    app.Do(Start);
                    app.WaitFor("  PopupTakePhoto.Morton [", 90);

                    app.Do("click PopupTakePhoto.Morton/PopupTakePhoto/btnBrowse");
                    app.Do("click PopupTakePhoto.Morton/PopupTakePhoto/btnSubmit");
                    // The upload is a PUT under the user's folder, logged with a body of 70 bytes.
                    Assert.Contains(" <70 bytes>", app.WaitForRequest("PUT works.oss.example /appUploads/10001/"));
                    string end = app.WaitForRequest("{\"eventType\":\"end\",\"sourceId\":1001,\"sourceType\":\"question\"");
                    Assert.Contains("\\\"answer\\\":[{\\\"type\\\":\\\"takePhoto\\\",\\\"data\\\":[\\\"https://works.example/appUploads/10001/\\\"]", end);
                    // isRight is 2, neither 0 nor 1, for the photo answer, whose data is the
                    // uploaded file's address; the unit then finishes.
                    Assert.Contains("\\\"isRight\\\":2", end);
                    app.WaitFor("  PopupUnitFinish.Morton [");
                }
                finally
                {
                    Environment.SetEnvironmentVariable("HOTFIX_OPEN_FILE", null);
                }
            }
        }

        [Fact]
        public void AVideoLessonPlaysItsVideoFromTheServerAndGoesOnWhenItEnds()
        {
            using (var app = new AppRun("player-video"))
            {
                app.Start();
                app.SignIn();
                app.WaitForRequest("GET cdn.example /course/602/morton.json");
                app.Do(Start);

                // The player checks the source's headers at the quality it starts with (SD) and plays it.
                string tree = app.WaitFor("      VideoPlayer [GComponent]", 90);
                Assert.Contains("  Stage.Morton [", tree);
                app.WaitForRequest("HEAD cdn.example /video/welcome-SD.mp4");
                Assert.Contains(app.Requests, r => r.Contains("{\"eventType\":\"begin\",\"sourceId\":100,\"sourceType\":\"video\""));
                // The wait for the finish popup covers the whole video. After it, the end of video
                // 100 and of chapter 703 are reported, and no HD file is ever requested.
                app.WaitFor("  PopupUnitFinish.Morton [", 90);
                Assert.Contains(app.Requests, r => r.Contains("{\"eventType\":\"end\",\"sourceId\":100,\"sourceType\":\"video\""));
                Assert.Contains(app.Requests, r => r.Contains("{\"eventType\":\"end\",\"sourceId\":703,\"sourceType\":\"chapter\""));
                Assert.DoesNotContain(app.Requests, r => r.Contains("welcome-HD.mp4"));
            }
        }

        [Fact]
        public void AVideosQualityPicksItsOwnFileAndALocalVideoHasNoQualities()
        {
            var quality = new VideoQualityManage();
            // Quality 1 turns the scheme-less "//" address into https with "-SD" before the
            // extension. Choosing 1 again returns false, 2 gives "-HD", and 0 gives the plain
            // file.
            quality.SetVideoUrl("//cdn.example/video/welcome.mp4", 1);
            Assert.Equal("https://cdn.example/video/welcome-SD.mp4", quality.getVideoUrl());
            Assert.False(quality.ChangeVideoQuality(1));
            Assert.True(quality.ChangeVideoQuality(2));
            Assert.Equal("https://cdn.example/video/welcome-HD.mp4", quality.getVideoUrl());
            Assert.True(quality.ChangeVideoQuality(0));
            Assert.Equal("https://cdn.example/video/welcome.mp4", quality.getVideoUrl());

            quality.SetVideoUrl("file:///course/602/welcome.mp4", 1);
            Assert.False(quality.ChangeVideoQuality(2));
            Assert.Equal("file:///course/602/welcome.mp4", quality.getVideoUrl());
        }

        [Fact]
        public void AChoiceOfTwoAnswersIsRightOnlyWithBothPicked()
        {
            TestApp.Register();
            UIPackage.AddPackage("Morton");
            var question = new Question(new Dravilix.Morton3D.Player.Config.JsonConfig(JsonMapper.ToObject(
                "{\"questionId\":9,\"questionType\":\"CHOICE\",\"name\":\"Gas giants\",\"contexts\":[],\"pictures\":[],\"knowledge\":[],"
                + "\"objectUrls\":[],\"questionFeedbacks\":[],\"answerFeedbackType\":\"ALL\",\"questionItem\":{\"displayNumber\":true,\"options\":["
                + "{\"answer\":true,\"content\":\"Jupiter\",\"coordinate\":{\"x\":0,\"y\":0},\"scaleValue\":100},"
                + "{\"answer\":false,\"content\":\"Mars\",\"coordinate\":{\"x\":0,\"y\":0},\"scaleValue\":100},"
                + "{\"answer\":true,\"content\":\"Saturn\",\"coordinate\":{\"x\":0,\"y\":0},\"scaleValue\":100}]}}")));
            var content = question.template.CreateExamQuestionContent(new GComponent(), question, EQuestionContentMode.Question);
            content.Render();
            // Only EQOption_auto buttons count as options. The three JSON options give three
            // buttons, with Jupiter and Saturn marked as answers.
            GButton[] options = content.QuestionContent.GetChildren().OfType<GButton>().Where(b => b.name == "EQOption_auto").ToArray();
            Assert.Equal(3, options.Length);

            // Picking only Jupiter is judged 0. Picking Saturn as well keeps Jupiter picked, so
            // both answers are chosen and the result is 1, while IsFirstRight stays false after
            // the wrong first try.
            options[0].FireClick(false);
            content.OnAnswer(EventBuilder.EventType.None);
            Assert.Equal(0, question.IsRight);

            options[2].FireClick(false);
            content.OnAnswer(EventBuilder.EventType.None);
            Assert.Equal(1, question.IsRight);
            Assert.False(question.IsFirstRight);
        }

        [Fact]
        public void ADragAnswerIsRightOnlyWithTheAreasOwnObjectInIt()
        {
            TestApp.Register();
            UIPackage.AddPackage("Morton");
            var question = new Question(new Dravilix.Morton3D.Player.Config.JsonConfig(JsonMapper.ToObject(
                "{\"questionId\":8,\"questionType\":\"DRAG\",\"name\":\"Our moon\",\"contexts\":[],\"pictures\":[],\"knowledge\":[],"
                + "\"objectUrls\":[],\"questionFeedbacks\":[],\"answerFeedbackType\":\"ALL\",\"questionItem\":{\"displayNumber\":false,"
                + "\"hotAreas\":[{\"dragType\":\"SINGLE\",\"isSwitch\":false,\"objectIds\":[1],\"isOrder\":false,\"coordinate\":{\"x\":600,\"y\":200},"
                + "\"displayBoxWeight\":200,\"displayBoxHeight\":200,\"adsorptionAreas\":[{\"id\":\"orbit\",\"coordinate\":{\"x\":650,\"y\":250},\"width\":100,\"height\":100,\"webPicUrl\":\"\"}]}],"
                + "\"drags\":[{\"webInitialDragUrl\":\"https://cdn.example/moon.png\",\"maximum\":1,\"isSwitch\":false,\"coordinate\":{\"x\":100,\"y\":200},\"scaleValue\":100},"
                + "{\"webInitialDragUrl\":\"https://cdn.example/sun.png\",\"maximum\":1,\"isSwitch\":false,\"coordinate\":{\"x\":300,\"y\":200},\"scaleValue\":100}]}}")));

            // Object ids are 1-based positions in drags, so 1 is the moon and 2 is the sun; the
            // hot area accepts only id 1.
            var empty = question.template.CreateExamQuestionContent(new GComponent(), question, EQuestionContentMode.Question);
            empty.Render();
            // With nothing dragged, the answer is not ready and is judged 0.
            Assert.False(empty.IsAnswerReady);
            empty.OnAnswer(EventBuilder.EventType.None);
            Assert.Equal(0, question.IsRight);

            // A content shows the question's last answer: the second object (the Sun) in the area.
            question.CommitAnswer(new DragQuestionAnswer(false, new System.Collections.Generic.List<int[]> { new[] { 2 } }, null, 1));
            var sun = question.template.CreateExamQuestionContent(new GComponent(), question, EQuestionContentMode.Question);
            sun.Render();
            sun.OnAnswer(EventBuilder.EventType.None);
            Assert.Equal(0, question.IsRight);

            // With the moon in the area the answer is right, and LastAnswer keeps the ids [1] for
            // the area.
            question.CommitAnswer(new DragQuestionAnswer(false, new System.Collections.Generic.List<int[]> { new[] { 1 } }, null, 1));
            var moon = question.template.CreateExamQuestionContent(new GComponent(), question, EQuestionContentMode.Question);
            moon.Render();
            moon.OnAnswer(EventBuilder.EventType.None);
            Assert.Equal(1, question.IsRight);
            Assert.Equal(new[] { 1 }, ((DragQuestionAnswer)question.LastAnswer).Answer[0]);
        }

        [Fact]
        public void AChaptersEndAndPauseAreReportedAsEnds()
        {
            // A chapter's end and its pause are both reported with eventType "end", while
            // UpdateDraft maps to "unknown".
            Assert.Equal("end", EventBuilder.EventType2String(EventBuilder.EventType.ChapterEnd));
            Assert.Equal("end", EventBuilder.EventType2String(EventBuilder.EventType.ChapterPause));
            Assert.Equal("unknown", EventBuilder.EventType2String(EventBuilder.EventType.UpdateDraft));
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Threading;
using LitJson;
using PureMVC.Interfaces;
using Scripts.Application;
using Scripts.Application.Models;
using Scripts.Hotfix;
using Server;
using VeryFS.Framework.Runtime.MVC;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// Homework handed in from a Scratch course's project chapter (SubmitHomeworkCommand, which the
    /// block IDE's finish sends as CMD_SUBMIT_HOMEWORK): the project is uploaded, posted as the
    /// unit's published homework, the chapter's progress is posted and the chapter completes.
    /// The course is the one StartUnitCommand loads (its chapters are the server's answer in
    /// tests/data/homework); the lesson list that opens it is not this job's. And the draft a live
    /// class's teacher asks for (ViewDraftCommand), answered to the teacher over IM.
    /// </summary>
    public class HomeworkJobTests : IDisposable
    {
        private readonly string data = Path.Combine(Path.GetTempPath(), "hotfix-homework-" + Guid.NewGuid().ToString("N"));
        private readonly StandInServer server;
        private readonly string gateway = GlobalSettings.HttpGatewayUrl;
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private readonly FrameContext frames = new FrameContext();
        private readonly string localProject = Path.Combine(UnityEngine.Application.persistentDataPath, "scratch", "local.sb3");
        private readonly ChapterListener listener = new ChapterListener();
        private readonly Scratch2DProxy course;

        /// <summary>Counts the chapter completions (CMD_CHAPTER_COMPLETE) the submit ends with.</summary>
        private sealed class ChapterListener : VeryMediator
        {
            public int Completed;

            public override string MediatorName => "HomeworkJobTests.ChapterListener";

            public override string[] ListNotificationInterests()
            {
                return new[] { "CMD_CHAPTER_COMPLETE" };
            }

            public override void HandleNotification(INotification notification)
            {
                Completed++;
            }
        }

        public HomeworkJobTests()
        {
            AppRun.Copy(Path.Combine(AppRun.Root, "tests", "data", "homework"), data);
            server = new StandInServer(data, AppRun.FreePort(), Path.Combine(data, "requests.log"));
            server.Start();
            Environment.SetEnvironmentVariable("HOTFIX_SERVER", server.Url);
            // As the host points the app's gateway at the server stand-in.
            GlobalSettings.HttpGatewayUrl = server.Url;
            SynchronizationContext.SetSynchronizationContext(frames);

            AppProxy app = TestApp.Register();
            app.DoAccessLogin(10001, "token-10001", false);
            course = new Scratch2DProxy();
            VeryFacade.Instance.RegisterProxy(course);
            VeryFacade.Instance.RegisterMediator(listener);

            // The unit as the class centre hands it to StartUnitCommand (a Scratch course), and its
            // chapters as that command reads them.
            app.GetSubjectData(SubjectsDefine.SCRATCH).AddTemplate(new CourseTemplate { subjectId = SubjectsDefine.SCRATCH, templateId = 11, courseCategoryId = 1 });
            app.SetLearningSubjectId(SubjectsDefine.SCRATCH);
            app.SetLearningTemplateId(11);
            course.SelectedCourse = new CourseLevel { id = 31, name = "Scratch starter", sequence = 1, subjectId = SubjectsDefine.SCRATCH, templateId = 11 };
            course.SelectedUnit = new UnitItemMoton { unitId = 3201, name = "The dancing cat", sequence = 4, levelId = 31, classId = 41, unitType = 0, totalChapter = 2 };
            course.ChaptersData.TryParse(JsonMapper.ToObject(File.ReadAllText(Path.Combine(data, "api", "course", "learning", "chapter.json")))["data"]["chapters"]);
            // The project chapter the learner works on in the IDE.
            course.CurrentLearningChapterId = 502;
        }

        public void Dispose()
        {
            VeryFacade.Instance.RemoveMediator(listener.MediatorName);
            VeryFacade.Instance.RemoveProxy(Scratch2DProxy.Name);
            ScratchIDEProxy.IDEReload(false);
            ScratchIDEProxy.IsIDELoadFinish = true;
            if (File.Exists(localProject))
            {
                File.Delete(localProject);
            }
            SynchronizationContext.SetSynchronizationContext(context);
            GlobalSettings.HttpGatewayUrl = gateway;
            Environment.SetEnvironmentVariable("HOTFIX_SERVER", null);
            server.Dispose();
            try
            {
                Directory.Delete(data, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>The IDE holds this project (as it keeps one in its local file).</summary>
        private void IdeHolds(byte[] project)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(localProject));
            File.WriteAllBytes(localProject, project);
            ScratchIDEProxy.LoadSb3FromLocal();
        }

        /// <summary>The learner finishes the homework; frames run until the chapter completes or time is up.</summary>
        private void Submit()
        {
            // xunit gives the test method a context of its own, which would wait for the app's
            // endless loops that the submission starts; the frames are the app's main thread.
            SynchronizationContext.SetSynchronizationContext(frames);
            VeryFacade.Instance.SendNotification("CMD_SUBMIT_HOMEWORK");
            for (int i = 0; i < 300 && listener.Completed == 0; i++)
            {
                frames.Frame();
                VeryFacade.Instance.Update();
            }
        }

        private string[] Requests()
        {
            string log = Path.Combine(data, "requests.log");
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }

        [Fact]
        public void AFinishedProjectIsUploadedAndHandedInAsTheUnitsHomework()
        {
            IdeHolds(new byte[] { 0x50, 0x4b, 3, 4, 1, 2, 3 });
            VeryFacade.Instance.RegisterCommand("CMD_SUBMIT_HOMEWORK", () => new SubmitHomeworkCommand());

            Submit();

            Assert.Equal(1, listener.Completed);
            string[] requests = Requests();
            Assert.Contains(requests, r => r.StartsWith("PUT") && r.Contains("/appUploads/10001"));
            string homework = requests.Single(r => r.StartsWith("POST") && r.Contains("/api/homeworks"));
            Assert.Contains("\"status\":\"PUBLISHED\"", homework);
            Assert.Contains("\"userId\":10001", homework);
            Assert.Contains("\"unitId\":3201", homework);
            Assert.Contains("\"projectId\":7302", homework);
            Assert.Contains("\"projectName\":\"Dancing cat\"", homework);
            Assert.Contains("\"courseName\":\"Scratch starter\"", homework);
            Assert.Contains("\"url\":\"https://works.example/appUploads/10001", homework);
            string progress = requests.Single(r => r.Contains("/api/course/learning/progress"));
            Assert.Contains("\"chapterId\":502", progress);
            Assert.Contains("\"chapterType\":\"PROJECT\"", progress);
            Assert.True(Array.IndexOf(requests, homework) < Array.IndexOf(requests, progress));
            // The answer's chapter count and the handed-in homework (read back) are the unit's now.
            Assert.Equal(2, course.SelectedUnit.completeChapter);
            Assert.True(course.HasHomework);
            Assert.Equal(88001, course.Homework.id);
        }

        [Fact]
        public void AnEmptyProjectIsNotHandedIn()
        {
            if (File.Exists(localProject))
            {
                File.Delete(localProject);
            }
            ScratchIDEProxy.IDEReload(false);
            ScratchIDEProxy.IsIDELoadFinish = true;
            VeryFacade.Instance.RegisterCommand("CMD_SUBMIT_HOMEWORK", () => new SubmitHomeworkCommand());

            Submit();

            Assert.Equal(0, listener.Completed);
            Assert.DoesNotContain(Requests(), r => r.Contains("/appUploads/") || r.Contains("/api/homeworks") || r.Contains("/learning/progress"));
        }

        [Fact]
        public void HomeworkTheServerRefusesDoesNotCompleteTheChapter()
        {
            File.WriteAllText(Path.Combine(data, "api", "homeworks.json"), "{\"errcode\": 5001, \"errmsg\": \"homework closed\"}");
            IdeHolds(new byte[] { 0x50, 0x4b, 3, 4, 9 });
            VeryFacade.Instance.RegisterCommand("CMD_SUBMIT_HOMEWORK", () => new SubmitHomeworkCommand());

            Submit();

            Assert.Equal(0, listener.Completed);
            string[] requests = Requests();
            Assert.Contains(requests, r => r.StartsWith("POST") && r.Contains("/api/homeworks"));
            Assert.DoesNotContain(requests, r => r.Contains("/learning/progress"));
            Assert.Equal(0, course.SelectedUnit.completeChapter);
        }

        [Fact]
        public void ATeacherAskingForTheDraftWithNoQuestionOpenIsAnsweredWithAnError()
        {
            // The live class's teacher command, as OnlineClass hands it on (its message id).
            VeryFacade.Instance.RegisterCommand("view_draft", () => new ViewDraftCommand());
            SynchronizationContext.SetSynchronizationContext(frames);

            VeryFacade.Instance.SendNotification("view_draft", 4242L);
            for (int i = 0; i < 300 && !Requests().Any(r => r.Contains("replyMessageId")); i++)
            {
                frames.Frame();
                VeryFacade.Instance.Update();
            }

            string reply = Requests().Single(r => r.Contains("replyMessageId"));
            Assert.Contains("\"type\":\"view_draft\"", reply);
            Assert.Contains("\"replyMessageId\":4242", reply);
            // To the class's teacher (the class info's counsellor).
            Assert.Contains("\"receivers\":[\"teacher:7007\"]", reply);
            Assert.Contains("\"errorCode\":1", reply);
            Assert.DoesNotContain(Requests(), r => r.Contains("/appUploads/"));
        }
    }
}

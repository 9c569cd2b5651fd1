using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using HardwarePlugin.Core;
using HardwarePlugin.PriviLio.Common;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VeryFS.Framework.Runtime;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// A hardware course unit's virtual board: PriviLioCourseHost loads the course scene, starts
    /// the unit's module (L1 GalnoDor) in HardwarePluginRuntime, hands the pupil's code to the
    /// page that runs it, and carries out the board commands the page sends back.
    /// </summary>
    public class HardwareCourseTests : IDisposable
    {
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private readonly FrameContext frames = new FrameContext();
        private static GameObject display;

        public HardwareCourseTests()
        {
            SynchronizationContext.SetSynchronizationContext(frames);
            SceneManager.sceneLoaded += BuildCourseScene;
        }

        public void Dispose()
        {
            SceneManager.sceneLoaded -= BuildCourseScene;
            PriviLioCourseHost.Close();
            for (int i = 0; i < 5; i++)
            {
                frames.Frame();
            }
            SynchronizationContext.SetSynchronizationContext(context);
        }

        /// <summary>
        /// What the course scene holds (the engine builds it from the scene's bundle): the scene
        /// root and the virtual board with its screen.
        /// </summary>
        private static void BuildCourseScene(Scene scene, LoadSceneMode mode)
        {
            if (!scene.name.StartsWith("privilio_python_", StringComparison.Ordinal))
            {
                return;
            }
            var root = new GameObject("HardwareSceneRoot").AddComponent<HardwareSceneRoot>();
            var board = new GameObject("PriviLioBoard");
            board.transform.SetParent(root.transform, false);
            var screen = new GameObject("Screen");
            screen.transform.SetParent(board.transform, false);
            var canvas = new GameObject("ScreenCanvas");
            canvas.transform.SetParent(screen.transform, false);
            display = new GameObject("Display", typeof(RectTransform));
            display.transform.SetParent(canvas.transform, false);
            display.AddComponent<RawImage>();
        }

        private T Run<T>(Task<T> task)
        {
            for (int i = 0; i < 300 && !task.IsCompleted; i++)
            {
                frames.Frame();
            }
            Assert.True(task.IsCompleted);
            return task.Result;
        }

        [Fact]
        public void TheL1ModuleRunsThePupilsCodeOnThePageAndShowsWhatThePageWritesOnTheBoardScreen()
        {
            var page = new EmbeddedBrowser(null);
            bool opened = Run(PriviLioCourseHost.OpenCourse("{\"moduleId\": \"galnodor\", \"questionId\": 301}", page).AsTask());

            Assert.True(opened);
            Assert.Equal("galnodor", PriviLioCourseHost.ActiveModuleId);
            Assert.True(PriviLioCourseHost.IsReady);

            PriviLioCourseHost.StartRun("screen.write('hello')\n");
            for (int i = 0; i < 10 && !PriviLioCourseHost.IsRunning; i++)
            {
                frames.Frame();
            }
            Assert.True(PriviLioCourseHost.IsRunning);
            string runId = PriviLioCourseHost.ActiveRunId;
            string code = Convert.ToBase64String(Encoding.UTF8.GetBytes("screen.write('hello')\n"));
            Assert.Contains("window.RunPriviLioVirtualCode('DRAVILIX_AI', '" + code + "', '" + runId + "');", page.EvaluatedScripts);

            // The page runs the code and sends the board's commands back.
            PriviLioCourseHost.SendJsMsg("{\"command\": \"write\", \"text\": \"hello\", \"runId\": \"" + runId + "\"}");
            frames.Frame();

            Assert.Equal("hello", display.transform.Find("TextLayer").GetComponent<Text>().text);
        }
    }
}

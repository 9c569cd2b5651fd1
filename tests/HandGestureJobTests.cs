using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Scripts.Hotfix;
using ScratchIDE.Proxy;
using Server;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// Hand gestures, the camera seeing tests/data/qr/run-to-hardware.png (a host that a test
    /// starts sees it too). The block IDE's gesture blocks use the AiGestureProxy the app hands
    /// them (IDEProxy.AiGesture): the IDE loads the model and turns recognition on, and the
    /// camera's frames go to the gesture service's socket (here the server stand-in in this
    /// process), whose answers come back to the IDE as the gesture it reads. The block IDE is not
    /// here, so that test makes the IDE's calls itself, in this process.
    /// </summary>
    public class HandGestureJobTests : IDisposable
    {
        private const string Socket = "hand-detect/ws/recognize_gesture_stream.ws";
        private const string FrameSent = "WS> gestureflow.example /hand-detect/ws/recognize_gesture_stream <";
        private const string Closed = "[HandGestureWs] 连接关闭";

        private readonly string data = Path.Combine(Path.GetTempPath(), "hotfix-gesture-" + Guid.NewGuid().ToString("N"));
        private readonly StandInServer server;
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private readonly FrameContext frames = new FrameContext();
        private readonly StringWriter errors = new StringWriter();
        private readonly TextWriter errorsBefore = Console.Error;

        public HandGestureJobTests()
        {
            AppRun.Copy(Path.Combine(AppRun.Root, "tests", "data", "gesture"), data);
            server = new StandInServer(data, AppRun.FreePort(), Path.Combine(data, "requests.log"));
            server.Start();
            Environment.SetEnvironmentVariable("HOTFIX_SERVER", server.Url);
            Environment.SetEnvironmentVariable("HOTFIX_CAMERA_PICTURE",
                Path.Combine(AppRun.Root, "tests", "data", "qr", "run-to-hardware.png"));
            SynchronizationContext.SetSynchronizationContext(frames);
            Console.SetError(TextWriter.Synchronized(errors));
            TestApp.Register().DoAccessLogin(10001, "token-10001", false);
        }

        public void Dispose()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            Console.SetError(errorsBefore);
            Environment.SetEnvironmentVariable("HOTFIX_CAMERA_PICTURE", null);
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

        private string[] Requests
        {
            get
            {
                string log = Path.Combine(data, "requests.log");
                return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
            }
        }

        /// <summary>
        /// Runs one frame (a tenth of a second of the app's time) in no less than 20 ms, so that
        /// the socket's connect and reply timeouts, counted in the app's time, leave the server
        /// stand-in time to answer on a busy machine.
        /// </summary>
        private void Frame()
        {
            frames.Frame();
            Thread.Sleep(20);
        }

        /// <summary>Runs frames until <paramref name="task"/> is done; gives its result.</summary>
        private T Run<T>(VeryFS.Utilities.Async.FSTask<T> task)
        {
            var t = task.AsTask();
            for (int i = 0; i < 300 && !t.IsCompleted; i++)
            {
                Frame();
            }
            Assert.True(t.IsCompleted);
            return t.Result;
        }

        /// <summary>Runs frames until <paramref name="done"/> holds or 300 frames have passed.</summary>
        private void FramesUntil(Func<bool> done)
        {
            for (int i = 0; i < 300 && !done(); i++)
            {
                Frame();
            }
        }

        [Fact]
        public void TheCamerasFramesGoToTheGestureSocketItsGestureReachesTheIdeAndAFrameWithNoHandClearsIt()
        {
            var hands = new List<AiGestureHandData>();
            // What the block IDE is handed as IDEProxy.AiGesture (Scratch2DMortonQuestionTemplate).
            AiGestureProxy ide = AiGestureProxy.Instance;
            try
            {
                // The camera sees the picture; its frame goes to the socket, which answers a thumb up.
                Assert.True(Run(ide.LoadModelAsync()));
                Assert.True(Run(ide.EnableGestureRecognitionAsync(hand => hands.Add(hand))));
                FramesUntil(() => hands.Count > 0 && SentOnLastSocket());
                Assert.Contains(Requests, r => r.StartsWith("WS gestureflow.example /hand-detect/ws/recognize_gesture_stream?token=token-10001 "));
                Assert.True(SentOnLastSocket());
                Assert.Equal("点赞", Assert.Single(hands).GestureName);
                Assert.Equal("点赞", ide.GetRecognitionResult());
                Assert.True(ide.HasHand("right"));
                Assert.Equal(-4.8f, ide.GetKeypointX("index_tip"), 3);

                // Run again with the camera blank: the socket answers that it sees no hand. (The old
                // socket's close is awaited first: told after the new connect, it is taken for the
                // new socket's.)
                ide.DisableGestureRecognition();
                Settle(1);
                Environment.SetEnvironmentVariable("HOTFIX_CAMERA_PICTURE", null);
                File.WriteAllText(Path.Combine(data, Socket), "{\"code\":0,\"data\":{\"num_hands_detected\":0,\"hands\":[]}}\n");
                Assert.True(Run(ide.EnableGestureRecognitionAsync(hand => hands.Add(hand))));
                FramesUntil(() => ide.GetRecognitionResult() != "点赞" && SentOnLastSocket());

                Assert.True(SentOnLastSocket());
                Assert.Equal("无可识别手势", ide.GetRecognitionResult());
                Assert.False(ide.IsGesture("点赞"));
                Assert.False(ide.HasHand("right"));
                Assert.Single(hands);
            }
            finally
            {
                ide.ReleaseModel();
                Settle(2);
            }
        }

        /// <summary>
        /// From the start: the AI dog's C++ chapter, whose IDE page asks the app (window.Gesture,
        /// the dog's own recognition) to wait for a thumb up; the camera's frame goes to the
        /// recognition service, whose answer is told to the page, and with no hand in the answers
        /// the wait runs out and the page is told so.
        /// </summary>
        [Fact]
        public void TheDogsPageWaitsForAGestureWhichTheCamerasFrameShowsOrForNoneUntilItsTimeRunsOut()
        {
            string page = CppHardwareIdeJobTests.NewPageSide();
            try
            {
                using (var app = new AppRun("hardware"))
                {
                    AppRun.Copy(Path.Combine(AppRun.Root, "tests", "data", "gesture"), app.Data);
                    CppHardwareIdeJobTests.OpenChapter(app, page, "aidog", "aidog", "", "hubIcon [GButton]\n", "DraviLixBleHub");

                    app.WaitForOutput("[Board aidog] connected", 30);
                    CppHardwareIdeJobTests.Page(page, 3, "{\"page\":\"ide.html\",\"call\":\"window.Gesture\",\"args\":[5,\"[\\\"点赞\\\"]\"]}");
                    app.WaitForOutput("chenmo--- call window.Gesture end code 0, res 点赞", 30);
                    Assert.Contains("{\"img\":\"/9j/", app.WaitForRequest("POST pyapi.eduapp.example /third-proxy-service/v1/ai/gesture?userId=10001"));
                    Assert.Contains("PopupDogRunning.AIDog [PopupWindow]", app.Tree());

                    // The service sees no hand from now on.
                    Func<int> asked = () => app.Requests.Count(r => r.StartsWith("POST pyapi.eduapp.example /third-proxy-service/v1/ai/gesture?"));
                    int before = asked();
                    File.WriteAllText(Path.Combine(app.Data, "third-proxy-service", "v1", "ai", "gesture.json"), "{\"code\":0,\"data\":{\"result\":[]}}");
                    CppHardwareIdeJobTests.Page(page, 4, "{\"page\":\"ide.html\",\"call\":\"window.Gesture\",\"args\":[2,\"[\\\"点赞\\\"]\"]}");
                    app.WaitForOutput("chenmo--- call window.Gesture end code 2, res timeout", 30);
                    Assert.True(asked() > before);
                }
            }
            finally
            {
                CppHardwareIdeJobTests.Remove(page);
            }
        }

        /// <summary>Whether the server has had a frame on the last socket opened.</summary>
        private bool SentOnLastSocket()
        {
            string[] requests = Requests;
            int opened = Array.FindLastIndex(requests, r => r.StartsWith("WS gestureflow.example "));
            return requests.Skip(opened + 1).Any(r => r.StartsWith(FrameSent));
        }

        /// <summary>
        /// Runs frames until the socket has told of <paramref name="closes"/> closes in all and its
        /// connect and reply timeouts (async void, counted by the test's context) have run out.
        /// </summary>
        private void Settle(int closes)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            for (int i = 0; i < 60 || (Closes() < closes && DateTime.UtcNow < end); i++)
            {
                Frame();
            }
        }

        private int Closes()
        {
            string text = errors.ToString();
            int count = 0;
            for (int at = text.IndexOf(Closed, StringComparison.Ordinal); at >= 0; at = text.IndexOf(Closed, at + 1, StringComparison.Ordinal))
            {
                count++;
            }
            return count;
        }
    }
}

/*
 * Runs the C++ IDE's compile-and-download chain with frames pumped by hand, against a local HTTP
 * server that answers with JSON files written under the test's own temp folder. The constructor
 * starts the server, and points HOTFIX_SERVER and the gateway at it. It then installs FrameContext
 * as the synchronization context, captures the console, registers the app and mediators, and
 * connects the OmniCore board. Dispose undoes these and deletes the folder. Download opens the
 * compile popup, chains the tasks into a queue and pumps frames until the queue reports or the
 * compile fails. The test supplies a failing compile and checks the popup's error and that nothing
 * reached the board.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using FairyGUI;
using Scripts.Application;
using Scripts.Application.Models;
using Scripts.Hotfix;
using Scripts.Hotfix.Hardware;
using Server;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// The C++ hardware IDE's download of code to an OmniCore board when the server's compile
    /// fails: the compile popup shows the error (CppHardwareViewController.OnClickDownload's task
    /// queue, with the popup as it opens it).
    /// </summary>
    public class HardwareDownloadTests : IDisposable
    {
        /// <summary>
        /// The third line lacks its semicolon, which the compile answer below reports.
        /// </summary>
        private const string Code = "#include <Hardware.h>\nint main() {\n  int a = 1\n  return 0;\n}\n";

        /// <summary>
        /// A new folder per test, since xUnit builds a fresh instance for each.
        /// </summary>
        private readonly string data = Path.Combine(Path.GetTempPath(), "hotfix-download-" + Guid.NewGuid().ToString("N"));
        private readonly StandInServer server;
        /// <summary>
        /// The gateway, context and console writer are saved here to be put back in Dispose.
        /// </summary>
        private readonly string gateway = GlobalSettings.HttpGatewayUrl;
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private readonly FrameContext frames = new FrameContext();
        private readonly StringWriter console = new StringWriter();
        private readonly TextWriter consoleBefore = Console.Out;

        public HardwareDownloadTests()
        {
            Directory.CreateDirectory(data);
            server = new StandInServer(data, AppRun.FreePort(), Path.Combine(data, "requests.log"));
            server.Start();
            Environment.SetEnvironmentVariable("HOTFIX_SERVER", server.Url);
            // As the host points the app's gateway at the server stand-in.
            GlobalSettings.HttpGatewayUrl = server.Url;
            Environment.SetEnvironmentVariable("HOTFIX_BOARD", DravilixOmniCore.BOARD_INFO.BoardName);
            // With FrameContext current, work posted to the context runs when the test calls
            // Frame.
            SynchronizationContext.SetSynchronizationContext(frames);
            Console.SetOut(console);

            TestApp.Register();
            // Mediator factories are registered once per process, and finding the popup's factory
            // means it was already done.
            if (!VeryMediator.HasFactory("PopupHardwareCompileTip.Hardware"))
            {
                HotViewName.RegisterMediators();
            }
            HardwareManager.Instance.RegisterControlBoard(DravilixOmniCore.BOARD_INFO);
            // Blocks until the OmniCore board, named by HOTFIX_BOARD above, is connected.
            HardwareManager.Instance.Connect(new Dictionary<string, string> { { DravilixOmniCore.BOARD_INFO.BoardName, "" } }, false).AsTask().Wait();
            // As the IDE's connect widget clears it when the IDE opens.
            HardwareManager.Instance.HasDownloadSuccess = false;
        }

        public void Dispose()
        {
            (GRoot.inst.GetChild("PopupHardwareCompileTip.Hardware") as Window)?.HideImmediately();
            HardwareManager.Instance.Close(true);
            Console.SetOut(consoleBefore);
            SynchronizationContext.SetSynchronizationContext(context);
            GlobalSettings.HttpGatewayUrl = gateway;
            Environment.SetEnvironmentVariable("HOTFIX_BOARD", null);
            Environment.SetEnvironmentVariable("HOTFIX_SERVER", null);
            server.Dispose();
            // Deletion can fail while a file is still held, and that IOException is ignored.
            try
            {
                Directory.Delete(data, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Writes the body the server gives for a request path, creating its folders first.
        /// </summary>
        private void Answer(string path, string body)
        {
            string file = Path.Combine(data, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, body);
        }

        /// <summary>The compile popup and the queue of tasks, as the C++ hardware IDE starts them.</summary>
        private bool Download(out GComponent popup)
        {
            var facade = VeryFacade.Instance;
            // The object array holds the popup's opening arguments: two zeros, the progress text
            // and the note.
            facade.ShowWindowAsync("PopupHardwareCompileTip.Hardware", new object[] { 0, 0, "正在编译代码...0%", "说明：编译代码需要连接网络，请保持网络顺畅，完成前请勿操作硬件" });
            var app = (AppProxy)facade.RetrieveProxy("AppProxy");
            var option = app.BuildOnlineCompileOption(Code, 15, "studentRealTimeJudge", HardwareManager.Instance.BoardPID, HardwareManager.Instance.GetCurrentBoardVersion());
            var compile = new ChannelOnlineCompileTask(v => { });
            // PreLineCount is the number of lines put before the pupil's code. The error line
            // shown is the compiler's minus it: 4 - 1 = 3.
            compile.PreLineCount = 1;
            compile.CodeLineCount = 4;
            compile.SetInPinValue(option);
            var fetch = new ChannelDownloadBinTask(v => { });
            var init = new ChannelInitDeviceTask(v => { });
            var transfer = new ChannelTransferBinTask(v => { });
            var restart = new ChannelRestMcuTask(v => { });
            // Each resultOutTask passes a task's output on: compile to fetch, fetch to init, init
            // to transfer. The restart task is linked to none.
            compile.resultOutTask = fetch;
            fetch.resultOutTask = init;
            init.resultOutTask = transfer;
            bool? result = null;
            // The callback records whether the whole queue finished ok.
            var queue = new CannelTaskQuene((ok, o) => result = ok);
            queue.AddTask(compile);
            queue.AddTask(new ChannelWaitTask(0.5f));
            queue.AddTask(fetch);
            queue.AddTask(new ChannelWaitTask(0.5f));
            queue.AddTask(init);
            queue.AddTask(transfer);
            queue.AddTask(restart);
            queue.StartTask();
            // Pumps at most 3000 frames, stopping as soon as the queue reports or the compile task
            // flags an error.
            for (int i = 0; i < 3000 && result == null && !compile.isError; i++)
            {
                frames.Frame();
            }
            // Ten more frames let the popup show the error after the loop ends.
            for (int i = 0; i < 10; i++)
            {
                frames.Frame();
            }
            popup = ((Window)GRoot.inst.GetChild("PopupHardwareCompileTip.Hardware")).contentPane;
            // Only a reported success counts. A null result, meaning unfinished, is failure.
            return result == true;
        }

        [Fact]
        public void ACompileErrorIsShownOnItsLineAndNothingReachesTheBoard()
        {
            // The async compile hands back a session key, and the result endpoint answers
            // compileResult 7 with the compiler's error and no executables.
            Answer("online-judge-service/self/htoj/v1/async/compile.json", "{\"code\": 0, \"data\": {\"sessionKey\": \"s-2\"}}");
            Answer("dubbing-api/v1/programming/result.json",
                "{\"errCode\": 0, \"data\": {\"compileResult\": 7, \"compileError\": \"main.cpp:4:3: error: expected ',' or ';' before 'return'\\n\", \"exePathList\": []}}");

            bool ok = Download(out GComponent popup);

            Assert.False(ok);
            // The connect line is cut out first, so any remaining "download" text would mean the
            // board was written to.
            Assert.DoesNotContain("download", console.ToString().Replace("[Board OMNI] connected", ""));
            // A compile error switches the popup's style controller to sampleError.
            Assert.Equal("sampleError", popup.GetController("style").selectedPage);
            // Line 4 of the compiled file is line 3 of the pupil's code (one line is put before it).
            Assert.Equal("第3行 'return' 前缺少逗号 ',' 或者分号 ';'", popup.GetChild("SampleErrorCom").asCom.GetChild("Desc").text);
            Assert.False(HardwareManager.Instance.HasDownloadSuccess);
        }
    }
}

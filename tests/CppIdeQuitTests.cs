using System.IO;
using System.IO.Compression;
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using Server;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// Leaving the C++ IDE (CppNewCodeViewController.QuitIDE): while the code runs, the learner is
    /// asked first; cancelling stays, confirming goes on with the same quit. The tutorial that leaving
    /// (IDE_QUIT) skips. And the check of the IDE package's version and its download that opens its
    /// workspace (CheckJsCode).
    /// </summary>
    public class CppIdeQuitTests
    {
        /// <summary>The C++ IDE on a course, as its mediator makes it, without its screen's parts.</summary>
        private sealed class CppIde : CppNewCodeViewController
        {
            public CppIde() : base(new GComponent(), null)
            {
                _courseProxy = (CourseProxy)VeryFacade.Instance.RetrieveProxy(CourseProxy.NAME);
                CodeCommonInfo = new CPPNewCommonInfo();
            }

            /// <summary>The screen's root, as OnRegister takes it from the popup.</summary>
            public GComponent Root { set { _rootView = value; } }
        }

        /// <summary>Counts the notifications of one name: the tooltip hiding (EVT_HIDE_TOOLTIP) that the
        /// quit sends once it goes on, the workspace openings (EVT_CPP_NEW_CHECK_WORKSPACE) of the
        /// IDE package check, or the tutorial's starts (EVT_PYTHON_SOFT_TUTORIAL_START).</summary>
        private sealed class NotificationCounter : VeryMediator
        {
            private readonly string _notificationName;
            public int Count;

            public NotificationCounter(string notificationName)
            {
                _notificationName = notificationName;
            }

            public override string MediatorName => "CppIdeQuitTests." + _notificationName;

            public override string[] ListNotificationInterests()
            {
                return new[] { _notificationName };
            }

            public override void HandleNotification(INotification notification)
            {
                Count++;
            }
        }

        /// <summary>Frames, each delivering the notifications queued before it (as AppModule's update does);
        /// with <paramref name="sleep"/> ms between them for answers from the network.</summary>
        private static void Frames(int count, int sleep = 0)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.Tick(1f / 30f);
                VeryFacade.Instance.Update();
                System.Threading.Thread.Sleep(sleep);
            }
        }

        [Fact]
        public void LeavingWhileTheCodeRunsAsksFirst()
        {
            TestApp.Register();
            var listener = new NotificationCounter("EVT_HIDE_TOOLTIP");
            VeryFacade.Instance.RegisterMediator(listener);
            try
            {
                var ide = new CppIde { _isRunning = true };

                // As the learner leaves for another scene of the lesson (Jump2Scene) while the code runs.
                ide.QuitIDE(ScratchViewController.ScratchExitAction.BackFromQuestion);
                Frames(5);
                GComponent box = MessageBoxTests.OpenBox();
                Assert.NotNull(box);
                Assert.Equal(0, listener.Count);
                box.GetChild("cancelButton").onClick.Call();
                Frames(5);
                Assert.Null(MessageBoxTests.OpenBox());
                Assert.Equal(0, listener.Count);

                ide.QuitIDE(ScratchViewController.ScratchExitAction.BackFromQuestion);
                Frames(5);
                MessageBoxTests.OpenBox().GetChild("okButton").onClick.Call();
                Frames(5);
                Assert.Null(MessageBoxTests.OpenBox());
                Assert.Equal(1, listener.Count);
            }
            finally
            {
                VeryFacade.Instance.RemoveMediator(listener.MediatorName);
            }
        }

        [Fact]
        public void LeavingBeforeTheTutorialEndsDoesNotStartItAgain()
        {
            TestApp.Register();
            var listener = new NotificationCounter("EVT_PYTHON_SOFT_TUTORIAL_START");
            VeryFacade.Instance.RegisterMediator(listener);
            try
            {
                // A learner who has not been through the tutorial leaves the IDE (IDE_QUIT skips it).
                PlayerPrefs.SetInt("PythonTutorialIndex", 0);
                new CppIde { Root = new GComponent() }.JumpTutorial();
                Frames(30);
                Assert.Equal(0, listener.Count);
                Assert.Equal(3, PlayerPrefs.GetInt("PythonTutorialIndex"));
            }
            finally
            {
                PlayerPrefs.DeleteKey("PythonTutorialIndex");
                VeryFacade.Instance.RemoveMediator(listener.MediatorName);
            }
        }

        [Fact]
        public void AnIdePackageOfAnotherVersionIsWaitedForAndTheWorkspaceOpensOnce()
        {
            TestApp.Register();
            var listener = new NotificationCounter("EVT_CPP_NEW_CHECK_WORKSPACE");
            VeryFacade.Instance.RegisterMediator(listener);
            try
            {
                var ide = new CppIde();
                // The server's IDE package is of a version this machine has no file of.
                ((CourseProxy)VeryFacade.Instance.RetrieveProxy(CourseProxy.NAME)).JsVersion = "7.7.7";
                typeof(CppNewCodeViewController).GetMethod("CheckJsCode", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(ide, null);

                // It is tried again every 8 s, 22 times at most (3 minutes), then the workspace opens once.
                for (int i = 0; i < 200 * 4; i++)
                {
                    EngineLoop.Tick(0.25f);
                    VeryFacade.Instance.Update();
                    System.Threading.Thread.Sleep(5);
                }
                Assert.Equal(1, listener.Count);
            }
            finally
            {
                VeryFacade.Instance.RemoveMediator(listener.MediatorName);
            }
        }

        [Fact]
        public void AnEmptyIdePackageIsFetchedAgainAndTheIdeOnDiskStays()
        {
            TestApp.Register();
            var listener = new NotificationCounter("EVT_CPP_NEW_CHECK_WORKSPACE");
            VeryFacade.Instance.RegisterMediator(listener);
            string data = Path.Combine(Path.GetTempPath(), "hotfix-idepackage-" + System.Guid.NewGuid().ToString("N"));
            string package = Path.Combine(data, "ide", "js", "6.6.6", "code.zip");
            string version = IdeWorld.Instance.Get<JSCodeManager>().SkulptIdePath + "/version.txt";
            string ide = Application.persistentDataPath + "/CppNewWeb/resource/sample6.0.0.zip/ide.html";
            var config = IdeWorld.Instance.Get<ScratchIDEConfig>();
            string source = config.sourceServerUrl;
            Directory.CreateDirectory(Path.GetDirectoryName(package));
            File.WriteAllBytes(package, new byte[0]);
            var server = new StandInServer(data, AppRun.FreePort(), Path.Combine(data, "requests.log"));
            server.Start();
            try
            {
                // The IDE package on disk is of the server's version; the server answers it empty.
                PythonSoftUtil.WriteStringFile(version, "6.6.6");
                PythonSoftUtil.WriteStringFile(ide, "ide");
                config.sourceServerUrl = server.Url + "/ide/js/";
                ((CourseProxy)VeryFacade.Instance.RetrieveProxy(CourseProxy.NAME)).JsVersion = "6.6.6";
                typeof(CppNewCodeViewController).GetMethod("CheckJsCode", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(new CppIde(), null);
                Frames(90, 10);
                Assert.Equal(0, listener.Count);
                Assert.True(File.Exists(ide));

                // A whole package (a zip, deflated) is unpacked and the workspace opens once.
                var zip = new MemoryStream();
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                {
                    archive.CreateEntry("ide.html");
                }
                using (var zlib = new ZLibStream(File.Create(package), CompressionLevel.Optimal))
                {
                    zlib.Write(zip.ToArray());
                }
                Frames(90, 10);
                Assert.Equal(1, listener.Count);
            }
            finally
            {
                config.sourceServerUrl = source;
                File.Delete(version);
                server.Dispose();
                Directory.Delete(data, true);
                VeryFacade.Instance.RemoveMediator(listener.MediatorName);
            }
        }
    }
}

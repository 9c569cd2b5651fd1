using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// Leaving the C++ IDE (CppNewCodeViewController.QuitIDE): while the code runs, the learner is
    /// asked first; cancelling stays, confirming goes on with the same quit. The tutorial that leaving
    /// (IDE_QUIT) skips. And the check of the IDE package's version that opens its workspace (CheckJsCode).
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

        /// <summary>Frames, each delivering the notifications queued before it (as AppModule's update does).</summary>
        private static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.Tick(1f / 30f);
                VeryFacade.Instance.Update();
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
    }
}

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
    /// asked first; cancelling stays, confirming goes on with the same quit.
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
        }

        /// <summary>Counts the tooltip hiding (EVT_HIDE_TOOLTIP) that the quit sends once it goes on.</summary>
        private sealed class QuitListener : VeryMediator
        {
            public int HideTips;

            public override string MediatorName => "CppIdeQuitTests.QuitListener";

            public override string[] ListNotificationInterests()
            {
                return new[] { "EVT_HIDE_TOOLTIP" };
            }

            public override void HandleNotification(INotification notification)
            {
                HideTips++;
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
            var listener = new QuitListener();
            VeryFacade.Instance.RegisterMediator(listener);
            try
            {
                var ide = new CppIde { _isRunning = true };

                // As the learner leaves for another scene of the lesson (Jump2Scene) while the code runs.
                ide.QuitIDE(ScratchViewController.ScratchExitAction.BackFromQuestion);
                Frames(5);
                GComponent box = MessageBoxTests.OpenBox();
                Assert.NotNull(box);
                Assert.Equal(0, listener.HideTips);
                box.GetChild("cancelButton").onClick.Call();
                Frames(5);
                Assert.Null(MessageBoxTests.OpenBox());
                Assert.Equal(0, listener.HideTips);

                ide.QuitIDE(ScratchViewController.ScratchExitAction.BackFromQuestion);
                Frames(5);
                MessageBoxTests.OpenBox().GetChild("okButton").onClick.Call();
                Frames(5);
                Assert.Null(MessageBoxTests.OpenBox());
                Assert.Equal(1, listener.HideTips);
            }
            finally
            {
                VeryFacade.Instance.RemoveMediator(listener.MediatorName);
            }
        }
    }
}

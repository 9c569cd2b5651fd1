using System;
using System.Threading;
using FairyGUI;
using Scripts.Hotfix;
using Scripts.Hotfix.Hardware;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Xunit;
using JSONNode = ZenFulcrum.EmbeddedBrowser.JSONNode;

namespace Hotfix.Tests
{
    /// <summary>
    /// The AI dog: the hardware IDE's page asks the app, through the JS bridge, to run the dog's
    /// tasks (an animation, speech, recognition); the app shows the dog running and answers the
    /// page when the task is done.
    /// </summary>
    public class AIDogTests : IDisposable
    {
        private readonly SynchronizationContext context = SynchronizationContext.Current;
        private readonly FrameContext frames = new FrameContext();

        public AIDogTests()
        {
            SynchronizationContext.SetSynchronizationContext(frames);
            TestApp.Register();
            if (!VeryMediator.HasFactory("PopupDogRunning.AIDog"))
            {
                HotViewName.RegisterMediators();
            }
        }

        public void Dispose()
        {
            AIDogJsBridgeHandler.ShowDog(false, DravilixDog.BOARD_INFO.BoardName);
            for (int i = 0; i < 5; i++)
            {
                frames.Frame();
            }
            SynchronizationContext.SetSynchronizationContext(context);
        }

        [Fact]
        public void APageShowTaskOpensTheRunningDogAndAnswersThePageWhenTheAnimationEnds()
        {
            // As the C++ hardware IDE joins its page to the bridge for the dog board.
            var page = new EmbeddedBrowser(null);
            AIDogJsBridgeHandler.InitBrowserAI(page);
            AIDogJsBridgeHandler.ShowDog(false, DravilixDog.BOARD_INFO.BoardName);

            Assert.True(page.InvokeFunction("window.WalnutDogShow", JSONNode.Parse("[\"开心\"]")));
            for (int i = 0; i < 30 && !page.EvaluatedScripts.Contains("WalnutDogShowEnd(\"True\")"); i++)
            {
                frames.Frame();
            }

            Assert.True(PopupDogRunningMediator.IsVisible);
            Assert.NotNull(GRoot.inst.GetChild("PopupDogRunning.AIDog"));
            Assert.Contains("WalnutDogShowEnd(\"True\")", page.EvaluatedScripts);
        }
    }
}

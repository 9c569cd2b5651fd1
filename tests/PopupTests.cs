/*
 * Tests popups through VeryFacade: Register joins a mediator type to a view name, a test opens the
 * view, steps frames with EngineLoop.Tick, then finds the window's buttons among GRoot's children
 * and clicks them. The task ShowWindowAsync returned completes with the clicked button's result,
 * or with -1 when the view has no registered mediator.
 */
using System.Threading.Tasks;
using FairyGUI;
using Scripts.Hotfix;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>Popups: a screen opens only through its registered mediator, and hands back the button's result.</summary>
    public class PopupTests
    {
        /// <summary>
        /// The factory builds a new mediator each time the view opens, and sets ViewComponent
        /// before OnCreate so OnCreate can use the view.
        /// </summary>
        private static void Register<T>(string viewName) where T : VeryMediator, new()
        {
            // As HotViewName.RegisterMediatorFactory joins each mediator to its view.
            VeryMediator.RegisterFactory(viewName, uiObject =>
            {
                T mediator = new T();
                mediator.ViewComponent = uiObject.Component;
                mediator.OnCreate();
                return mediator;
            });
        }

        /// <summary>
        /// Each tick is 1/30 s, so Frames(5) advances about 0.17 s.
        /// </summary>
        private static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.Tick(1f / 30f);
            }
        }

        [Fact]
        public void HubPromptClosesWithOkWhenItsButtonIsClicked()
        {
            Register<PopupHubPromptMediator>("PopupHubPrompt.Hardware");
            Task<int> shown = VeryFacade.Instance.ShowWindowAsync("PopupHubPrompt.Hardware").AsTask();
            Frames(5);
            // No button has been clicked yet, so the task is still waiting.
            Assert.False(shown.IsCompleted);

            GObject ok = null;
            // The loop stops at the first window whose content pane has btnOk. A child that is not
            // a window, or has no btnOk, yields null and the search goes on.
            for (int i = 0; i < GRoot.inst.numChildren && ok == null; i++)
            {
                var window = GRoot.inst.GetChildAt(i) as Window;
                ok = window?.contentPane?.GetChild("btnOk");
            }
            Assert.NotNull(ok);
            ok.onClick.Call();
            Frames(5);

            Assert.True(shown.IsCompleted);
            Assert.Equal((int)DialogResult.OK, shown.Result);
        }

        [Fact]
        public void TheMistakeBookOfALearnerWithoutLessonsPutsTheCaretSizeBackWhenItCloses()
        {
            TestApp.Register();
            Register<PopupMortonMistake>("Mistake.Morton");
            // The caret size is saved before the view opens, so the check after RemoveMediator can
            // tell whether it was put back.
            float caret = UIConfig.inputCaretSize;
            VeryFacade.Instance.NavigateView("Mistake.Morton", true);
            Frames(5);
            Assert.NotNull(VeryFacade.Instance.RetrieveMediator("PopupMortonMistake"));

            VeryFacade.Instance.RemoveMediator("PopupMortonMistake");
            Assert.Equal(caret, UIConfig.inputCaretSize);
        }

        [Fact]
        public void ViewWithoutARegisteredMediatorDoesNotOpen()
        {
            // No factory is registered for this name.
            Task<int> shown = VeryFacade.Instance.ShowWindowAsync("PopupNobodyRegistered.Hardware").AsTask();
            Frames(5);
            Assert.True(shown.IsCompleted);
            Assert.Equal(-1, shown.Result);
        }
    }
}

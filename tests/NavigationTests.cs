using System.Threading.Tasks;
using FairyGUI;
using Scripts.Hotfix;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Xunit;

namespace Hotfix.Tests
{
    /// <summary>
    /// Screens open and go back: VeryFacade.NavigateView / NavigateBack over NavigateUICommand's
    /// view stack, with the screen mediators as HotViewName.RegisterMediators registers them.
    /// </summary>
    public class NavigationTests
    {
        private const string Home = "NavHome.Tests";
        private const string Schedule = "SchoolSchedule.Main";

        /// <summary>A screen to start from; keeps the arguments it was last shown with.</summary>
        private sealed class HomeMediator : VeryMediator
        {
            public static object[] LastArgs;

            public override void OnRegister(object[] args)
            {
                LastArgs = args;
            }
        }

        private static void Setup()
        {
            if (!VeryMediator.HasFactory(Schedule))
            {
                HotViewName.RegisterMediators();
            }
            if (!VeryMediator.HasFactory(Home))
            {
                VeryMediator.RegisterFactory(Home, uiObject => new HomeMediator { ViewComponent = uiObject.Component });
            }
        }

        private static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                EngineLoop.Tick(1f / 30f);
            }
        }

        [Fact]
        public void BackButtonOfTheScheduleScreenReturnsToTheScreenBeforeWithItsArguments()
        {
            Setup();
            // The schedule screen's title bar, as its layout has it: "base" holding "btnNavBack".
            GComponent schedule = VeryFacade.Instance.RetrieveViewAsync(Schedule).AsTask().Result;
            var bar = new GComponent { name = "base" };
            var back = new GButton { name = "btnNavBack" };
            bar.AddChild(back);
            schedule.AddChild(bar);

            VeryFacade.Instance.NavigateView(Home, "unit 7");
            VeryFacade.Instance.NavigateView(Schedule);
            Frames(2);
            Assert.Equal(Schedule, VeryFacade.Instance.CurrentViewName);
            Assert.NotNull(VeryFacade.Instance.RetrieveMediator("SchoolScheduleMediator"));
            Assert.False(VeryFacade.Instance.IsViewShowing(Home));

            HomeMediator.LastArgs = null;
            back.onClick.Call();
            Frames(2);

            Assert.Equal(Home, VeryFacade.Instance.CurrentViewName);
            Assert.Equal(Home, NavigateUICommand.CurrentViewName);
            Assert.True(VeryFacade.Instance.IsViewShowing(Home));
            Assert.False(VeryFacade.Instance.IsViewShowing(Schedule));
            Assert.Null(VeryFacade.Instance.RetrieveMediator("SchoolScheduleMediator"));
            Assert.Equal(new object[] { "unit 7" }, HomeMediator.LastArgs);
        }
    }

    /// <summary>
    /// The message box (UIModule.MsgBox) as the app's screens ask with it: the MsgBoxType chooses
    /// its buttons, and the button clicked is the answer.
    /// </summary>
    public class MessageBoxTests
    {
        internal static GComponent OpenBox()
        {
            for (int i = GRoot.inst.numChildren - 1; i >= 0; i--)
            {
                var window = GRoot.inst.GetChildAt(i) as Window;
                if (window != null && window.name == UIModule.MsgBoxViewName && window.isShowing)
                {
                    return window.contentPane;
                }
            }
            return null;
        }

        [Fact]
        public void ExitPromptAnsweredWithCancelKeepsTheLearnerInTheCourse()
        {
            // As the course screens ask before leaving (NewCourseExamView, NewCoursePlayerView).
            Task<int> answer = UIModule.MsgBox("ExitClassroom", "ExitClassroomMsg", MsgBoxType.YesNo, "quitCourse").AsTask();
            GComponent box = OpenBox();
            Assert.NotNull(box);
            Assert.False(answer.IsCompleted);
            Assert.True(box.GetChild("cancelButton").visible);

            box.GetChild("cancelButton").onClick.Call();

            Assert.True(answer.IsCompleted);
            Assert.Equal(0, answer.Result);
            Assert.Null(OpenBox());
        }

        [Fact]
        public void OneButtonNoticeShowsOnlyItsNamedButtonAndAnswersOk()
        {
            // As the C++ screens suggest a run ("运行一下看看项目效果吧~", MsgBoxType.OneBtn).
            Task<int> answer = UIModule.MsgBox("提示", "运行一下看看项目效果吧~", MsgBoxType.OneBtn, "立即运行").AsTask();
            GComponent box = OpenBox();
            Assert.NotNull(box);
            Assert.False(box.GetChild("cancelButton").visible);
            Assert.Equal("立即运行", box.GetChild("okButton").text);

            box.GetChild("okButton").onClick.Call();

            Assert.True(answer.IsCompleted);
            Assert.Equal(1, answer.Result);
        }
    }
}

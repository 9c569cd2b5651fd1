/*
 * Drives a course screen that shows either a video player or an exam sub-view, chosen by the
 * SWITCH_COURSE_VIEW notification, and keeps the "mode" controller and background colour in step
 * with it. Both sub-views are built once in OnCreate and reused. curView points at the active one,
 * which receives OnRegister, forwarded notifications and OnRemove. Registration starts the IM
 * heartbeat and loads message history and class info, and removal stops the heartbeat and tears
 * down the active sub-view. IDE_QUIT leaves the course and returns to the "main" scene.
 */
using FairyGUI;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("OldScratchCourse.Scratch")]
    public class OldScratchCourseMediator : VeryMediator
    {
        /// <summary>
        /// All of these reach HandleNotification; every name except SWITCH_COURSE_VIEW is forwarded
        /// to the active sub-view, if there is one.
        /// </summary>
        private static readonly string[] notificationInterests =
        {
            "APP_RESUME",
            "APP_PAUSE",
            "EXAM_SUBMIT_ANSWER_RESPONSE",
            "SWITCH_COURSE_VIEW",
            "IDE_QUIT",
            // 查看作品详情弹窗
            "PROJECT_PROMPT_REQUESTED",
        };

        private NewCoursePlayerView coursePlayerView;
        private NewCourseExamView courseExamView;
        private Controller mode;
        /// <summary>
        /// Null whenever no sub-view is active, including in loading mode; it is cleared right
        /// after each OnRemove so a sub-view is not removed twice.
        /// </summary>
        private ICourseView curView;
        private GLoader bg;
        private AppProxy _appProxy;

        public override string MediatorName => "OldScratchCourseMediator";

        public override void OnCreate()
        {
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            // Only the player view gets a reference to this mediator; the exam view is built
            // without one.
            coursePlayerView = new NewCoursePlayerView(this);
            courseExamView = new NewCourseExamView();
            var videoCom = ViewComponent.GetChild("video").asCom;
            coursePlayerView.OnCreate(videoCom);
            var examCom = ViewComponent.GetChild("exam").asCom;
            courseExamView.OnCreate(examCom);
            bg = ViewComponent.GetChild("bgLoader").asLoader;
            mode = ViewComponent.GetController("mode");
        }

        //这个方法在mediator注册时执行
        public override async void OnRegister(object[] args)
        {
            HotLog.Info("OldScratchCourseMediator.OnRegister");
            curView = null;
            mode.SetSelectedIndex((int)CourseMode.Null);
            IMHelper.Instance.SendHeartBeat = true;
            //適配頁面提前加载的数据延迟
            await FSTask.Delay(250);
            _appProxy.GetHistoryIMMessage(1, 15, "", 0, 0);
            // The history request above is fired without waiting, while this class-info request
            // for the current learning unit's class is awaited.
            await _appProxy.GetClassInfo(_appProxy.GetLearningUnit().classId, false);
        }

        public override void OnRemove()
        {
            IMHelper.Instance.SendHeartBeat = false;
            if (curView != null)
            {
                curView.OnRemove();
                curView = null;
            }

            base.OnRemove();
        }

        public override string[] ListNotificationInterests()
        {
            HotLog.Info("OldScratchCourseMediator.ListNotificationInterests");
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            HotLog.Info("OldScratchCourseMediator.HandleNotification " + notification.Name);
            base.HandleNotification(notification);
            //切换模式
            if (notification.Name == "SWITCH_COURSE_VIEW")
            {
                // Body carries the arguments passed on to the chosen sub-view's OnRegister, and
                // Type names the mode.
                var arr = (object[])notification.Body;
                var params1 = notification.Type;
                // The old sub-view is removed before the new one is picked, so switching to the
                // same mode registers that sub-view afresh.
                if (curView != null)
                {
                    curView.OnRemove();
                    curView = null;
                    mode.SetSelectedIndex((int)CourseMode.Null);
                }

                var modeID = CourseMode.Null;
                switch (params1)
                {
                    case "video":
                        modeID = CourseMode.Video;
                        curView = coursePlayerView;
                        bg.color = new Color(0f, 0f, 0f);
                        break;
                    case "exam":
                        modeID = CourseMode.Exam;
                        curView = courseExamView;
                        bg.color = new Color(1f, 1f, 1f);
                        break;
                    // Loading shows only the background and leaves curView null, so nothing is
                    // forwarded until another mode is picked; an unknown type leaves the mode at
                    // Null.
                    case "loading":
                        modeID = CourseMode.Loading;
                        bg.color = new Color(1f, 1f, 1f);
                        break;
                }

                mode.SetSelectedIndex((int)modeID);

                if (curView != null)
                {
                    curView.OnRegister(arr);
                }
            }
            else
            {
                switch (notification.Name)
                {
                    case "IDE_QUIT":
                        // After the quit starts, IDE_QUIT is still forwarded to the active
                        // sub-view below.
                        QuitIDE();
                        break;
                }

                if (curView != null)
                {
                    curView.HandleNotification(notification);
                }
            }
        }

        private async void QuitIDE()
        {
            var mainProxy = (Scratch2DProxy)Facade.RetrieveProxy("Scratch2DProxy");
            mainProxy.TrackLeaveChapter();
            mainProxy.TrackExitClassRoom();
            // 不要直接删除关闭IM视图，被视图置顶覆盖导致闪烁
            this.SendNotification("CLOSE_IM_VIEW");
            VeryFacade.Instance.SendNotification("EXIT_SCRATCH_COURSE");
            // Navigating back and clearing the resource cache wait until the main scene has
            // loaded.
            await AppModule.ChangeSceneAsync("main");
            VeryFacade.Instance.NavigateBack();
            mainProxy.ClearResCache();
        }
    }
}

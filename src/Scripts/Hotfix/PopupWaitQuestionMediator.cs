/*
 * A full-screen popup that closes when a question is entered, on the shut-down event, or on a
 * scene change. It scales its content on screens narrower than 16:9 and selects a mobile or PC
 * style. Its Exit and Menu buttons are routed to MortonStageMediator. On each registration it
 * reports the view's appearance to the offline class data.
 */
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupWaitQuestion.Main")]
    public class PopupWaitQuestionMediator : VeryMediator
    {
        public static readonly string NAME = nameof(PopupWaitQuestionMediator);
        public override string MediatorName => NAME;

        private static readonly string[] notificationInterests =
        {
            "EVENT_ENTER_QUESTION",
            "EVENT_MORTONG_SHUT_DOWN",
            "EVENT_CHANGE_SCENE",
        };

        private GButton _btnExit;
        private GButton _btnMenu;
        private GLoader _computerIcon;
        private PopupWindow Window => ViewComponent as PopupWindow;

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, nameof(OnCreate));

            Window.onShowAnimation = (pop) =>
            {
            };

            ViewComponent.MakeFullScreen();
            (ViewComponent as PopupWindow).bringToFontOnClick = false;

            var content = Window.contentPane.GetChild("content").asCom;
            // Example: at 1600×1200 the ratio is 1.33, under 16:9, so the content scales by
            // 1600/1920 ≈ 0.83. A 16:9 or wider screen keeps a scale of 1.
            var ratio = (float)GRoot.inst.width / GRoot.inst.height;
            var scale = 1f;
            // 按纵向缩放
            if (ratio < (16f / 9f)) 
                scale = GRoot.inst.width / 1920f;
            content.SetScale(scale, scale);
            _computerIcon = content.GetChild("computer").asLoader;
            _computerIcon.url = "texture/offlineClass/computer.png";
            Window.contentPane.GetController("uiStyle").SetSelectedPage(UnityEngine.Application.isMobilePlatform ? "mobile" : "pc");
            
            _btnExit = Window.contentPane.GetChild("btnExit").asButton;
            _btnMenu = Window.contentPane.GetChild("btnMenu").asButton;
            
            // Fetched once at creation. The button handlers use this instance and do not await the
            // async calls.
            var stageMediator = Facade.RetrieveMediator(MortonStageMediator.Name) as MortonStageMediator;
            _btnExit.onClick.Add(()=>{ stageMediator.ExitCourseAsync(); });
            _btnMenu.onClick.Add(()=>{ stageMediator.ShowSceneMenuAsync(MediatorName); });
        }

        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, nameof(OnRegister));
            base.OnRegister(args);
            
            // 跟踪问题界面展示
            CourseProxy courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            // When offlineClassData is null, nothing is reported.
            courseProxy.LearningProxy.offlineClassData?.OnQuestionViewAppear();
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, nameof(OnRemove));
            
            base.OnRemove();
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "EVENT_ENTER_QUESTION":
                case "EVENT_MORTONG_SHUT_DOWN":
                case "EVENT_CHANGE_SCENE":
                    Window.Hide();
                    break;
            }
        }

        public void Hide()
        {
            Window.Hide();
        }
    }
}

/*
 * Runs the full-screen scene-jump popup. OnCreate wires the mask, close, minimize, log, back and
 * review buttons. It also chooses a view controller from AppProxy.IsOldScratchCourse(0), which
 * then receives every OnRegister, OnRemove and HandleNotification call. OnRegister blocks students
 * in a live course, and otherwise shows the panel and plays the "anima" transition. Closing plays
 * that transition in reverse before hiding. In a live course, EnableLiveCouseSetting swaps the
 * back button's handler on register and restores it on remove.
 */
using System;
using FairyGUI;
using Scripts.Application;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [ViewAttribute("PopupScratchJumpScene.Main", 0)]
    public class PopupScratchJumpSceneMediator : VeryMediator
    {
        public const string Name = "PopupScratchJumpSceneMediator";

        public const string ViewName = "PopupScratchJumpScene";

        static readonly string[] notificationInterests = new string[]
        {
            "EVENT_MORTONG_SHUT_DOWN",
            "EVENT_ENTER_SCRATCH_EXAM",
            "EVENT_ENTER_QUESTION",
            "EVENT_LEAVE_QUESTION",
            "EVT_HISTORYVIDEO_SHOW",
            "EVT_HISTORYVIDEO_HIDE",
            "CLOSE_JUMP_WINDOW",
            "CMD_LOCK_SCREEN",
            "EVENT_CHANGE_SCENE"
        };

        public override string MediatorName => Name;

        public PopupWindow Window => ViewComponent as PopupWindow;

        private GObject maskCmpt;
        private FairyGUI.Transition _anim;
        private FairyGUI.Controller mUIStyleCtrl;
        private MediatorViewController _viewController;
        private GComponent scenesCompt;
        /// <summary>
        /// The mask and close handlers set this flag, so further clicks during the 300 ms close
        /// delay return early. It is only cleared again by the next OnRegister.
        /// </summary>
        private bool _animPlaying = false;

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");

            // Assigns an empty callback; the visible opening effect comes from the "anima"
            // transition played in OnRegister.
            Window.onShowAnimation = (PopupWindow win) =>
            {
            };

            ViewComponent.MakeFullScreen();

            maskCmpt = Window.contentPane.GetChild("mask");
            maskCmpt.onClick.Set(async () =>
            {
                if (_animPlaying)
                    return;

                _animPlaying = true;

                await HandleClose();
            });

            scenesCompt = Window.contentPane.GetChild("sceneJumpers").asCom;
            _anim = Window.contentPane.GetTransition("anima");

            scenesCompt.GetChild("btn_close").onClick.Set(async () =>
            {
                if (_animPlaying)
                    return;

                _animPlaying = true;

                await HandleClose();
            });

            GObject btnMini = scenesCompt.GetChild("btn_mini");
            mUIStyleCtrl = scenesCompt.GetController("uiStyle");
            btnMini.onClick.Set(() =>
            {
                OnClickMinimize();
            });

            GObject btnLog = scenesCompt.GetChild("btn_log");
            btnLog.onClick.Set(()=>
            {
                var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
                appProxy?.PlayerNeedUpload();
            });
            // The log button is only made visible for a PrepareCourseArgument launch; otherwise it
            // keeps the visibility set in the package.
            if (AppModule.LaunchArgument is PrepareCourseArgument)
            {
                btnLog.visible = true;
            }

            GObject btnBack = scenesCompt.GetChild("btn_back");
            // Set replaces existing handlers so EnableLiveCouseSetting can later swap this
            // button's action. The optional "btnBack" on the content pane uses Add and is skipped
            // when absent.
            btnBack.onClick.Set(OnClickBack);
            Window.contentPane.GetChild("btnBack")?.onClick.Add(OnClickBack);

            scenesCompt.GetChild("reviewBtn").onClick.Add(() =>
            {
                Window.HideImmediately();
                Facade.SendNotificationImmediately("EVT_EXIT_CLASSROOM", null);
            });

            AppProxy appProxy1 = Facade.RetrieveProxy("AppProxy") as AppProxy;
            int subjectID = appProxy1.GetLearningSubjectId();

            if (!appProxy1.IsOldScratchCourse(0))
            {    //morton
                _viewController = new MortonJumpSceneViewController(ViewComponent, this);
            }
            else
            {    //scratch
                _viewController = new OldScratchJumpSceneViewController(ViewComponent, this);
            }
            
            // The controller's OnCreate runs after all buttons are wired, using the controller
            // chosen just above.
            _viewController.OnCreate();

            // Both stay hidden until OnRegister, unless that method returns early for a student in
            // a live course.
            scenesCompt.visible = false;
            maskCmpt.visible = false;
        }

        /// <summary>
        /// Hides only after a 300 ms wait, giving the reversed transition time to run before the
        /// window closes.
        /// </summary>
        private async FSTask HandleClose()
        {
            _anim.PlayReverse();

            await FSTask.Delay(300);
            Window.Hide();
        }

        private async FSTask HandleLiveCourseClose()
        {
            Facade.ShowHint("直播课中无法选关");
            // Marks the retrieved popup as shown via wasShowPopup, then closes it with the usual
            // Hide.
            UIPopup window = (await Facade.RetrieveViewAsync("PopupScratchJumpScene.Main")).Object as UIPopup;
            if (window != null)
            {
                window.wasShowPopup = true;
            }
            Window.Hide();
        }

        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            // This branch returns before the view controller's OnRegister, EnableLiveCouseSetting
            // and the open notification, so the panel is never shown.
            if (appProxy.isInLiveCourse && appProxy.isStudent)
            {
                HandleLiveCourseClose();
                return;
            }
            scenesCompt.visible = true;
            maskCmpt.visible = true;

            _animPlaying = true;
            _anim.Play();
            mUIStyleCtrl.selectedIndex = 0;

            if (!maskCmpt.visible)
            {
                maskCmpt.visible = true;
            }

            _animPlaying = false;

            _viewController.OnRegister(args);
            
            EnableLiveCouseSetting(true);
            
            Facade.SendNotification("EVT_ON_JUMP_SCENE_OPEN");
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            // Teardown mirrors OnRegister: restore the back handler, unregister the controller,
            // announce the close, then hide the panel and mask.
            EnableLiveCouseSetting(false);
            _viewController.OnRemove();

            Facade.SendNotification("EVT_ON_JUMP_SCENE_CLOSE");

            scenesCompt.visible = false;
            maskCmpt.visible = false;
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);

            // Only the listed names close the window. Every notification, including the
            // history-video ones and CMD_LOCK_SCREEN, is still passed on to the view controller.
            switch (notification.Name)
            {
                case "EVENT_MORTONG_SHUT_DOWN":
                case "EVENT_ENTER_SCRATCH_EXAM":
                case "EVENT_ENTER_QUESTION":
                case "EVENT_LEAVE_QUESTION":
                case "EVENT_CHANGE_SCENE":
                case "CLOSE_JUMP_WINDOW":
                    Window.Hide();
                    break;
            }

            _viewController?.HandleNotification(notification);
        }

        private void OnClickMinimize()
        {
            // Minimizing is ignored in a live course, matching EnableLiveCouseSetting hiding
            // btn_mini there.
            if (AppModule.IsInLiveCourse)
                return;

            HotLog.LogTrack(MediatorName, "OnClickMinimize");

            Window.Hide();

            (Facade.RetrieveProxy("Scratch2DProxy") as Scratch2DProxy)?.TrackMinimize();
            Platform.PlatformUtils.MinimizeWindow();
        }
        
        /// <summary>
        /// Does nothing outside a live course. With enable true it hides btn_mini and points
        /// btn_back at OnLiveCourseBack; with false it shows btn_mini and restores OnClickBack.
        /// </summary>
        private void EnableLiveCouseSetting(bool enable)
        {
            if (!AppModule.IsInLiveCourse)
                return;
            var sceneJumpersComponent = Window.contentPane.GetChild("sceneJumpers").asCom;
            GObject miniBtn =  sceneJumpersComponent.GetChild("btn_mini");
            if(miniBtn != null)
            {
                miniBtn.visible = !enable;
            }
            GObject backBtn =  sceneJumpersComponent.GetChild("btn_back");
            if (enable)
            {
                backBtn?.onClick.Set(OnLiveCourseBack);
            }
            else
            {
                backBtn?.onClick.Set(OnClickBack);
            }
        }

        private void OnClickBack()
        {
            Window.HideImmediately();
            Facade.SendNotificationImmediately("EVT_EXIT_CLASSROOM", null);
        }

        /// <summary>
        /// Hides the window first, then shows a hint to students and stops there. For others it
        /// sends EVT_EXIT_LIVE_COURSE_MORTON with false when the first unit part has exactly one
        /// chapter, and true otherwise, including when the unit data is missing.
        /// </summary>
        private async void OnLiveCourseBack()
        {
            var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            Window.HideImmediately();
            if (appProxy.isStudent)
            {
                Facade.ShowHint("直播课中无法选关");
                return;
            }
            var unitDetail = appProxy.GetLiveCourseLearningUnitData().Item1;
            var unitPart = unitDetail?.detailInfo?.parts;

            if (unitPart != null && unitPart[0] != null && unitPart[0].chapters != null && unitPart[0].chapters.Count == 1)
            {
                Facade.SendNotification("EVT_EXIT_LIVE_COURSE_MORTON", false);
            }
            else
            {
                Facade.SendNotification("EVT_EXIT_LIVE_COURSE_MORTON", true);
            }
        }
    }
}

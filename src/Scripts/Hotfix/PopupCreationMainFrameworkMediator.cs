/*
 * Runs the full-screen 3D creation popup: it builds the top bar and the right-hand toolbar, then
 * hands most of the work and any notification it doesn't handle itself to a
 * CreationMortonViewController. OnCreate looks up the UI parts and must run before OnRegister,
 * which reads settings, starts the profilers and hooks OnUpdate into AppModule.onUpdate. OnRemove
 * takes these down again. Each frame, OnUpdate shows or hides the top bar in student mode,
 * refreshes the debug labels, steps the quality down when FPS stays low, and keeps the runtime
 * paused while the screen is locked. nextHideTime and the rollover flags are shared between the
 * story-stage click handlers and OnUpdate.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using Scripts.Hotfix.Proxies;
using Dravilix.Morton3D.Player;
using Hetu.Block;
using Hetu.IDE;
using LitJson;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Rendering;
using VeryFS.Creation.Runtime;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using Object = VeryFS.Creation.Runtime.Object;

namespace Scripts.Hotfix
{
    [View("PopupCreationMain.Creation3D")]
    public class PopupCreationMainFrameworkMediator : VeryMediator
    {
        /// <summary>
        /// Static flag that other code can read; set true at the end of OnRegister and false after
        /// OnRemove has run.
        /// </summary>
        public static bool IsVisible = false;
        /// <summary>
        /// Own notifications; ListNotificationInterests merges them with the ClassViewController
        /// list.
        /// </summary>
        private static readonly string[] notificationInterests = new string[]
            {"IDE_QUIT", "IDE_RESULT", "IDE_SAVE", "IDE_CLASS_VIEW_STATUS", 
                "EVENT_LEAVE_QUESTION", "EVENT_COMMIT_HOMEWORK","EVT_EXIT_CLASSROOM", 
                "ON_HIDE_TOPBAR", "ON_TOOLBAR_MENU_ACTION", "ON_TOOLBAR_MENU_CREATED",
                "ON_ATTACH_RIGHTBARITEM", "ON_DETACH_RIGHTBARITEM", "ON_VIDEOWINDOW_SHOW",
                "Hetu.IDE.PROJECT_IS_OPENED","APP_PAUSE", "APP_RESUME", "CMD_LOCK_SCREEN"};
        
        public override string MediatorName => "PopupCreationMainFrameworkMediator";
        protected CreationMortonViewController viewController;

        private FPSProfiler fpsProfiler;
        private MemoryProfiler memProfiler;
        private CreationLowFpsDetector lowFpsDetector;
        private bool enableDebugFps;
        private bool enableDebugMem;

        private GList rightMenuList;
        private Controller topBarCtrl;
        private Controller debugFpsCtrl;
        private Controller debugMemCtrl;
        private GLabel debugFpsLabel;
        private GLabel debugMemLabel;
        private GObject topBar;
        private GObject btnMenu;
        private GObject btnExit;

        private bool isRollOver;
        private bool showTopBarOnClick;
        /// <summary>
        /// Top-bar timing state: -1 means the bar is hidden; on mobile it is the real time at which
        /// to hide it; on desktop float.MaxValue marks it as shown while the pointer is over it.
        /// </summary>
        private float nextHideTime;
        /// <summary>
        /// Top-bar bounds in global coordinates, taken once in OnRegister from the bar's size at
        /// that moment.
        /// </summary>
        private Rect topBarRect;

        private FSTimer topbarTimer;

        /// <summary>
        /// Unit suffixes for HumanReadableSize, indexed by how many times the size was divided by
        /// 1024.
        /// </summary>
        private static readonly string[] units = {"B", "KB", "MB", "GB", "TB", "PB"};
        
        protected PopupWindow Window => ViewComponent as PopupWindow;

        private CreativeProject project;

        private StoryStage storyStage;

        private CourseProxy courseProxy;

        public override string[] ListNotificationInterests()
        {
            // Merges both lists and drops duplicates while keeping first-seen order, so a name is
            // registered only once even if both lists contain it.
            List<string> interests = new List<string>();
            interests.AddRange(notificationInterests);
            interests.AddRange(ClassViewController.ListNotificationInterests());
            List<string> list = new List<string>();
            foreach (string str in interests)
            {
                if (!list.Contains(str))
                {
                    list.Add(str);
                }
            }

            return list.ToArray();
        }

        public override void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");
            var view = ViewComponent as PopupWindow;
            // Stops a click from bringing this window in front of others, so the ResetLayer
            // ordering is not undone.
            view.bringToFontOnClick = false;
            view.onShowAnimation = null;
            ViewComponent.MakeFullScreen();


            var windowContent = view.contentPane.GetChild("topBar").asCom;
            topBar = windowContent;

            // The topBar controller is taken from the content pane, not from the topBar component,
            // so it switches the whole layout between "show" and "hide".
            topBarCtrl = Window.contentPane.GetController("topBar");

            rightMenuList = windowContent.GetChild("listRight").asList;

            // Created here so viewController.OnCreate runs after the top bar is found, and
            // OnRegister can later forward args to it.
            viewController = new CreationMortonViewController(ViewComponent, this);
            viewController.OnCreate();

            debugFpsCtrl = Window.contentPane.GetController("showDebugFps");
            debugMemCtrl = Window.contentPane.GetController("showDebugMem");

            debugFpsLabel = Window.contentPane.GetChild("debugFps").asLabel;
            debugMemLabel = Window.contentPane.GetChild("debugMem").asLabel;

            btnExit = windowContent.GetChild("btnExit");
            btnExit.onClick.Add(HandleExitButtonClicked);
            var ctrl = windowContent.GetController("uistyle");
            ctrl.SetSelectedPage("normal");
        }

        public override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            base.OnRegister(args);

            // The proxy is fetched here rather than in OnCreate, so OnUpdate and
            // HandleNotification depend on OnRegister having run.
            courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            //open profile
            enableDebugFps = MonoSingleton<CreationQualitySettings>.Instance.debugFps;
            enableDebugMem = MonoSingleton<CreationQualitySettings>.Instance.debugMem;
            // The profiler is always created, because the low-FPS detector below takes it even
            // when the debug FPS label is off.
            fpsProfiler = new FPSProfiler("DebugFps");
            memProfiler = new MemoryProfiler();

            // Page 1 shows the debug overlay and page 0 hides it.
            debugFpsCtrl.selectedIndex = enableDebugFps ? 1 : 0;
            debugMemCtrl.selectedIndex = enableDebugMem ? 1 : 0;

            // Clears any pooled items from an earlier registration before adding the menu button,
            // so the button is not added twice.
            rightMenuList.RemoveChildrenToPool();
            btnMenu = AddToolbarMenu("menu", "TOOLBAR_BUTTON_SHOWMENU");
            rightMenuList.ResizeToFit();

            viewController.OnRegister(args);

            VeryFacade.Instance.SendNotification("TECH_KEY_ENTER");
            VeryFacade.Instance.SendNotification("EVT_HIDE_POPUP_LOADING");
            IsVisible = true;
            // The top bar starts hidden; the per-frame logic and ON_HIDE_TOPBAR show it later.
            topBarCtrl.SetSelectedPage("hide");
            
            AppModule.onUpdate += OnUpdate;
            lowFpsDetector = null;
            // The detector is made only when automatic quality selection is allowed; the log lines
            // below treat this as the user having no saved 3D settings.
            if (MonoSingleton<CreationQualitySettings>.Instance.CanAutoSelectQuality())
            {
                lowFpsDetector = new CreationLowFpsDetector(fpsProfiler);
            }

            // Samples FPS only when something reads it: the debug label or the detector.
            fpsProfiler.enable = enableDebugFps || lowFpsDetector != null;
            if (lowFpsDetector != null)
            {
                HotLog.Debug("[Creation3D]No user 3d settings, check low fps");
            }
            else
            {
                HotLog.Debug("[Creation3D]User has set 3d settings, do not check low fps");
            }

            project = MonoSingleton<ProjectRunner>.Instance.Project as CreativeProject;
            isRollOver = false;
            showTopBarOnClick = UnityEngine.Application.isMobilePlatform;
            nextHideTime = -1;
            // Converts the bar's local rectangle to stage coordinates so it can be compared with
            // Stage.inst.touchPosition in OnUpdate.
            topBarRect = topBar.LocalToGlobal(new Rect(0, 0, topBar.width, topBar.height));
            
            CreateStoryStageIfNeeded();
            // Registers the exit and menu buttons as click areas with PopupLockNodeMediator under
            // this mediator's name; OnRemove removes them by the same name.
            PopupLockNodeMediator.AddClickAreas(MediatorName, new List<GObject>(){btnExit, btnMenu});
            // Before jumping to another scene, an open question is marked finished and its end
            // event is sent, then the end event for the current scene is sent.
            courseProxy.LearningProxy.offlineClassData.JumpToSceneAction = async (sid) =>
            {
                if (courseProxy.CurQuestion != null)
                {
                    courseProxy.CurQuestion.examination.IsFinish = true;
                    courseProxy.Player.ForceReportEndEvent(courseProxy.CurQuestion.examination);
                }

                Dravilix.Morton3D.Player.Config.Scene scene = courseProxy.Player.Course.GetScene(courseProxy.Player.CurrentSceneId);
                courseProxy.Player.ForceReportEndEvent(scene);
                viewController.Jump2Scene(sid);
            };

            // Both parts are null-checked, so a missing question or template is skipped.
            courseProxy.CurQuestion?.template?.OnQuestionViewAppear();
        }

        public override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            PopupLockNodeMediator.RemoveClickAreas(MediatorName);
            AppModule.onUpdate -= OnUpdate;
            FSTimer.Cancel(ref topbarTimer);
            // storyStage is only set in student mode, hence the null check.
            storyStage?.Dispose();
            
            viewController.OnRemove();
            base.OnRemove();
            // Cleared last, after the view controller and the base mediator have been removed.
            IsVisible = false;

        }

        public override void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            switch (notification.Name)
            {
                case "ON_ATTACH_RIGHTBARITEM":
                {
                    // Index 0 puts the attached item at the front of the right-hand list, before
                    // the menu button.
                    rightMenuList.AddChildAt(notification.Body as GObject, 0);
                    rightMenuList.ResizeToFit();
                    break;
                }
                case "ON_DETACH_RIGHTBARITEM":
                {
                    rightMenuList.ResizeToFit();
                    break;
                }
                case "ON_HIDE_TOPBAR":
                {
                    // The body must be a boxed bool; anything else throws when it is cast.
                    bool hide = (bool) notification.Body;
                    topBarCtrl.SetSelectedPage(hide ? "hide" : "show");
                    break;
                }
                case "ON_VIDEOWINDOW_SHOW":
                {
                    // Keeps this window below the video window when both share a parent.
                    ResetLayer((Window) notification.Body);
                    break;
                }
                case "APP_PAUSE":
                {
                    Object.context.Pause();
                    break;
                }
                case "APP_RESUME":
                {
                    // A resume is ignored while the screen is locked; otherwise APP_RESUME would
                    // undo the lock's pause.
                    if (!courseProxy.lockScreenData.LockScreen)
                        Object.context.Resume();
                    break;
                }
                case "CMD_LOCK_SCREEN":
                {
                    HandleLockScreen();
                    break;
                }
                default:
                {
                    // Every other notification, including the ClassViewController ones and
                    // ON_TOOLBAR_MENU_ACTION, goes to the view controller.
                    viewController.HandleNotification(notification);
                    break;
                }
            }
        }

        private void HandleExitButtonClicked()
        {
            Facade.SendNotificationImmediately("EVT_EXIT_CLASSROOM");
        }

        private GObject AddToolbarMenu(string pageName, string eventName)
        {
            // Items come from the list's pool, and onClick.Set replaces any handler a reused
            // button still carries from earlier use.
            GButton button = rightMenuList.AddItemFromPool("ui://Creation3D/BtnMenu").asButton;
            button.name = pageName;
            button.data = eventName;
            button.onClick.Set(() =>
            {
                Facade.SendNotification("ON_TOOLBAR_MENU_ACTION", eventName);
            });
            // The button's "act" controller is set to the page named by pageName.
            button.GetController("act").SetSelectedPage(pageName);
            return button;
        }

        private void ResetLayer(Window video)
        {
            // Indexes are compared only when both windows share a parent; a video window under a
            // different parent is left as it is.
            if (video.parent == Window.parent)
            {
                int videoIndex = video.parent.GetChildIndex(video);
                int winIndex = Window.parent.GetChildIndex(Window);
                // The window is moved just below the video. Example: video at index 1 and window
                // at 3 gives a window index of 1 and a video index of 2.
                if (winIndex > videoIndex)
                {
                    Window.parent.SetChildIndex(Window, videoIndex);
                }
            }
        }
        
        private void CreateStoryStageIfNeeded()
        {
            // Only student-mode projects get a story stage, together with the click and rollover
            // handlers that drive the top bar.
            if (project.projectMode != ProjectMode.Student)
            {
                return;
            }

            storyStage = new StoryStage(ViewComponent, project);
            storyStage.root.onClick.Add(() =>
            {
                if (showTopBarOnClick)
                {
                    if (project.projectMode != ProjectMode.Student)
                    {
                        return;
                    }

                    // On mobile the first tap shows the bar, and every tap pushes the hide
                    // deadline 2 seconds ahead. Example: a tap at t=10 sets 12, and another at
                    // t=11.5 moves it to 13.5.
                    if (nextHideTime < 0)
                    {
                        Facade.SendNotification("ON_HIDE_TOPBAR", false);
                    }

                    nextHideTime = Time.realtimeSinceStartup + 2f;
                }
            });

            storyStage.root.onRollOver.Add(() => { isRollOver = true; });
            storyStage.root.onRollOut.Add(() => { isRollOver = false; });
        }

        private void OnUpdate()
        {
            if (isRollOver)
            {
                // Desktop student mode: while the pointer is over the story stage, moving into the
                // bar rectangle shows the bar, and moving out hides it again.
                if (project.projectMode == ProjectMode.Student && !showTopBarOnClick)
                {
                    if (nextHideTime < 0)
                    {
                        if (topBarRect.Contains(Stage.inst.touchPosition))
                        {
                            // float.MaxValue only marks the bar as shown; the time-based hide
                            // below runs just when showTopBarOnClick is true.
                            nextHideTime = float.MaxValue;
                            Facade.SendNotification("ON_HIDE_TOPBAR", false);
                            Debug.Log("FocusIn, next time=" + nextHideTime);
                        }
                    }
                    else if (nextHideTime > 0)
                    {
                        if (!topBarRect.Contains(Stage.inst.touchPosition))
                        {
                            nextHideTime = -1;
                            Facade.SendNotification("ON_HIDE_TOPBAR", true);
                            Debug.Log("FocusOut, next time=" + nextHideTime);
                        }
                    }
                }
            }

            if (showTopBarOnClick)
            {
                // Mobile: hides the bar once real time passes the deadline set by the last tap.
                if (nextHideTime > 0)
                {
                    if (Time.realtimeSinceStartup >= nextHideTime)
                    {
                        nextHideTime = -1;
                        Facade.SendNotification("ON_HIDE_TOPBAR", true);
                    }
                }
            }

            if (enableDebugMem)
            {
                // The profiler is updated before its totals are read, so the label shows this
                // frame's allocated and reserved memory.
                memProfiler.Update();
                debugMemLabel.text =
                    "占用内存:" + HumanReadableSize(memProfiler.unityTotalAllocatedMem) +
                    "\r\n预留内存:" + HumanReadableSize(memProfiler.unityTotalReservedMemory) + "\r\n";
            }

            if (enableDebugFps || lowFpsDetector != null)
            {
                // Begin and End run back to back each frame to take one frame sample.
                fpsProfiler.Begin();
                fpsProfiler.End();
                if (lowFpsDetector != null)
                {
                    if (lowFpsDetector.IsLow)
                    {
                        // The detector is reset first, so the next downgrade waits for a fresh run
                        // of low frames.
                        lowFpsDetector.Reset();
                        CreationQualitySetting next = MonoSingleton<CreationQualitySettings>.Instance.NextQualitySetting();
                        if (next != null)
                        {
                            int fps = fpsProfiler.FPS;
                            var current = MonoSingleton<CreationQualitySettings>.Instance.Current;
                            Debug.Log($"[Creation3D]Fps is low, current={fps}, target=28," +
                                      $" change from {current.Quality} to {next.Quality}, aa from {current.Antialiasing} to {next.Antialiasing}");
                            // The new quality is requested through a message on the runtime
                            // context, and the change is sent to the tracker along with the FPS
                            // that caused it.
                            var mes = Object.context.AddMessage<IDEQualityRequestMessage>(false);
                            mes.setting = next;
                            U3DTracker.Instance.TrackU3D(U3DTracker.BuildTrackU3DData("creation3d_auto_quality",new JsonData()
                            {
                                ["from"] = current.Quality,
                                ["to"] = next.Quality,
                                ["aaFrom"] = current.Antialiasing,
                                ["aaTo"] = next.Antialiasing,
                                ["fps"] = fps,
                            }));
                        }
                        else
                        {
                            // With no lower quality left the detector is stopped and dropped,
                            // which also turns off the detector part of the FPS check above.
                            lowFpsDetector?.Stop();
                            lowFpsDetector = null;
                        }
                    }
                }
            }

            if (enableDebugFps)
            {
                debugFpsLabel.text = $"帧率:{fpsProfiler.FPS}";
            }

            // Checked every frame, so the runtime is paused again while the screen stays locked,
            // even if something resumed it.
            if (courseProxy.lockScreenData.LockScreen && !Object.context.IsPaused)
            {
                Object.context.Pause();
            }

            // The top bar is forced back into view whenever the current node is locked, even after
            // it was hidden.
            if (courseProxy.LearningProxy.IsCurNodeLockedScreen() && topBarCtrl.selectedPage == "hide")
            {
                topBarCtrl.SetSelectedPage("show");
            }
        }

        public static string HumanReadableSize(long lsize)
        {
            // Divides by 1024 until the value is below 1024, counting the steps to pick the unit.
            // Example: 5000 becomes 4.88 with order 1, which prints as "5KB" because of the N0
            // rounding.
            double bytes = 1024;
            double size = Math.Abs(lsize);
            // The sign is kept apart so negative values go through the same loop and come out as,
            // for example, "-5KB".
            var direction = lsize < 0 ? -1 : 1;
            int order = 0;
            while (size >= bytes)
            {
                size /= bytes;
                order++;
            }

            // Adjust the format string to your preferences. For example "{0:0.#}{1}" would
            // show a single decimal place, and no space.
            return string.Format("{0:N0}{1}", direction * size, units[order]);
        }

        private void HandleLockScreen()
        {
            // Fetches the proxy again into a local variable that hides the field of the same name.
            var courseProxy = Facade.RetrieveProxy("CourseProxy") as CourseProxy;
            if (courseProxy.lockScreenData.LockScreen)
            {
                Object.context.Pause();
            }
            else
            {
                Object.context.Resume();
            }
        }
    }
}

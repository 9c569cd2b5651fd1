/*
 * Runs a full-screen challenge screen. It wires the exit, restart and task buttons, reacts to IDE
 * and challenge notifications, and keeps a per-frame timer while a challenge is running. OnCreate
 * caches the page controllers and child widgets. OnRegister fetches the shared CGSData from the
 * Scratch2DProxy and hooks Update into the app's frame callback, and OnRemove unhooks it and
 * clears the challenge flags. The viewMode controller moves between the "none", "all" and
 * "loading" pages, and the taskDes controller shows the timer and task widget once a challenge
 * begins.
 */
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Application;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("CGSMainView.ChuangGuanSai", 0)]
    public class CGSMainViewMediator : VeryMediator
    {
        private Controller _viewMode;
        private Controller _taskWidgetC;
        private GComponent _taskWidget;

        private static readonly string[] notificationInterests =
            {"CMD_IDE_ENTERED", "CMD_GOTO_NEXT_TASK", "CGS_BEGIN_CHALLENGE", "IDE_PASS_FAIL_WITH_INFO", "CMD_CHALLENGE_COMPLETE"};

        private CGSData _cgsData;
        private bool _challengeBeginFlag;
        /// <summary>
        /// Frame time gathered since the last label refresh, so the time label is redrawn about
        /// once a second rather than every frame.
        /// </summary>
        private float _oneSecond;
        private Scratch2DProxy _scratchProxy;

        public override string MediatorName => "CGSMainViewMediator";

        public override void OnCreate()
        {
            ViewComponent.MakeFullScreen();
            _scratchProxy = Facade.RetrieveProxy("Scratch2DProxy") as Scratch2DProxy;
            _viewMode = ViewComponent.GetController("viewMode");
            _taskWidgetC = ViewComponent.GetController("taskDes");
            var btnExit = ViewComponent.GetChild("btnExit").asButton;
            btnExit.onClick.Set(OnClickBtnExit);
            var btnRestart = ViewComponent.GetChild("btnRestart").asButton;
            btnRestart.onClick.Set(OnClickBtnRestart);
            _taskWidget = ViewComponent.GetChild("taskWidget").asButton;
            _taskWidget.onClick.Set(OnClickTaskWidget);
        }

        public override void OnRegister(params object[] args)
        {
            base.OnRegister(args);
            // Fetched again on each registration, so the mediator works with whatever CGSData the
            // proxy currently holds.
            _cgsData = _scratchProxy.GetCGSData();
            _viewMode.SetSelectedPage("none");
            _taskWidgetC.SetSelectedPage("false");
            // Subscribed here and removed in OnRemove; the two must stay paired or Update keeps
            // running after the view is gone.
            AppModule.onUpdate += Update;
        }

        public override void OnRemove()
        {
            base.OnRemove();
            AppModule.onUpdate -= Update;
            // Clears both flags on removal so no challenge or pending reload stays marked after
            // this screen closes.
            _cgsData.ChallengeFlag = false;
            CGSData.IsReloadProject = false;
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            HotLog.Info($"CGSMainViewMediator.HandleNotification {notification.Name}");
            switch (notification.Name)
            {
                case "CMD_IDE_ENTERED":
                    ShowAll();
                    break;
                case "CGS_BEGIN_CHALLENGE":
                    BeginChallenge();
                    break;
                case "IDE_PASS_FAIL_WITH_INFO":
                    var info = (string) notification.Body;
                    // The body is cast straight to string, so a body of another type throws here.
                    Facade.ShowWindowAsync("PopupFailToastView.ChuangGuanSai", new object[] {info});
                    break;
                case "CMD_GOTO_NEXT_TASK":
                    // Hides any open message box, such as an exit or restart confirmation, before
                    // the challenge is marked finished.
                    if (UIMsgBox.WindowInstance != null)
                        UIMsgBox.WindowInstance.Hide();
                    ChallengeFinish();
                    break;
                case "CMD_CHALLENGE_COMPLETE":
                    var type = notification.Type;
                    // "next" and "exit" show the loading page; any other type, including null,
                    // reloads the project instead.
                    if (type == "next" || type == "exit")
                        _viewMode.SetSelectedPage("loading");
                    else
                        Reload();
                    break;
            }
        }

        private async void ShowAll()
        {
            // Two 250 ms waits: the first before showing the full layout, the second before the
            // task description popup opens over it.
            await FSTask.Delay(250);
            _viewMode.SetSelectedPage("all");
            await FSTask.Delay(250);
            Facade.ShowWindowAsync("PopupTaskDescription.ChuangGuanSai");
        }

        private void BeginChallenge()
        {
            // Resets the accumulator so the first label update comes a full second after the
            // start.
            _oneSecond = 0;
            _cgsData.ChallengeTime = 0;
            _challengeBeginFlag = true;
            _cgsData.ChallengeFlag = true;
            _taskWidgetC.SetSelectedPage("true");
            _taskWidget.GetChild("labTime").text = @"00:00";
            InitTaskTarget();
        }

        private void InitTaskTarget()
        {
            var unit = _cgsData.GetLearningUnit();
            var unitId = unit.unitId;
            var itemData = _cgsData.GetItemDataByUnitId(_cgsData.LearningLevelId, unitId);
            var desTxt = I18NEx.Str("TaskTarget");
            // Star types "1", "2", "3" and "3plus" get the challenge-target prefix; any other
            // value keeps the task-target prefix.
            switch (itemData.starType)
            {
                case "1":
                case "2":
                case "3":
                case "3plus":
                    desTxt = I18NEx.Str("ChallengeTarget");
                    break;
            }

            var labTask = _taskWidget.GetChild("labTask").asTextField;
            labTask.text = desTxt + ":" + _cgsData.GetTaskTxt(_cgsData.LearningLevelId, unitId);
        }

        /// <summary>
        /// A false argument changes nothing; only a win stops the timer and clears the flag.
        /// </summary>
        private void ChallengeFinish(bool win = true)
        {
            if (win)
            {
                _challengeBeginFlag = false;
                _cgsData.ChallengeFlag = false;
            }
        }

        private async FSTask SetDownloadTotalSize(int totalSize)
        {
            // Zero or negative sizes do nothing; otherwise the modal wait is closed and the
            // download popup gets the size and unit detail.
            if (totalSize > 0)
            {
                UIModule.CloseModalWait();
                var appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
                var itemDetail = appProxy.GetLearningUnitDetailItem();
                var ret = await Facade.ShowWindowAsync("PopupDownload.Main", new object[] {totalSize, itemDetail});
            }
        }

        private async void OnClickBtnExit()
        {
            var ret = await UIModule.MsgBox(I18NEx.Str("LeaveLevel"), I18NEx.Str("LeaveLevelMsg"));
            // A result of 1 is taken as confirmation; any other result leaves the screen as it is.
            if (ret == 1)
            {
                _viewMode.SetSelectedPage("loading");
                // The scene change is awaited first, then the course proxy is shut down, then
                // navigation goes back.
                await AppModule.ChangeSceneAsync("main", 0, true);
                var corseProxy = Facade.RetrieveProxy("CourseProxy") as Scripts.Hotfix.Proxies.CourseProxy;
                await corseProxy.Shutdown();
                Facade.NavigateBack();
            }
        }

        private void Reload()
        {
            _challengeBeginFlag = false;
            // Marks the project for reload and resets the timer and pages before the IDE reload is
            // triggered; OnRemove clears this mark again.
            CGSData.IsReloadProject = true;
            _cgsData.ChallengeTime = 0;
            _cgsData.ChallengeFlag = false;
            _viewMode.SetSelectedPage("none");
            _taskWidgetC.SetSelectedPage("false");
            ScratchIDEProxy.IDEReload();
        }

        private async void OnClickBtnRestart()
        {
            var ret = await UIModule.MsgBox(I18NEx.Str("RestartLevel"), I18NEx.Str("RestartLevelMsg"));
            if (ret == 1)
            {
                Reload();
            }
        }

        private void OnClickTaskWidget()
        {
            Facade.ShowWindowAsync("PopupTaskDescription.ChuangGuanSai");
        }

        private void Update()
        {
            if (_challengeBeginFlag)
            {
                _cgsData.ChallengeTime += Time.deltaTime;
                _oneSecond += Time.deltaTime;
                // With a steady deltaTime of 0.4 s, the third frame brings the total to 1.2;
                // subtracting 1 keeps 0.2, so the leftover time carries into the next second.
                // Because the test is strict, a total of exactly 1.0 waits one more frame.
                if (_oneSecond > 1)
                {
                    _oneSecond--;
                    _taskWidget.GetChild("labTime").text = GetChallengeTimeStr();
                }
            }
        }

        private string GetChallengeTimeStr()
        {
            // Truncates to whole seconds and caps at 5999, so the label stops at "99:59". For
            // example, 125.7 s becomes 125, which gives 2 minutes and 5 seconds, shown as "02:05".
            int challengeTimeSec = (int) _cgsData.ChallengeTime;
            if (challengeTimeSec > 6000 - 1)
            {
                challengeTimeSec = 6000 - 1;
            }

            int challengeTimeM = challengeTimeSec / 60;
            int challengeTimeS = challengeTimeSec % 60;
            string challengeTimeStr = $"{challengeTimeM:D2}:{challengeTimeS:D2}";
            return challengeTimeStr;
        }
    }
}

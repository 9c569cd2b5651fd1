/*
 * Plays a timed task-result sequence in this order: it resets the task ticks, shows up to three
 * task texts, ticks the completed missions, animates and sounds the star rating, fades the stars
 * out, hides itself, and then opens the challenge-result popup with the same ChallengeResult.
 * OnRegister runs the whole sequence through awaited delays. A per-frame Update hooked onto
 * AppModule.onUpdate drives the fade, and OnRemove unhooks it.
 */
using VeryFS.Framework.Runtime;
using VeryFS.Framework.App;
using FairyGUI;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using Scripts.Application.Models;
using UnityEngine;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupTaskResultView.ChuangGuanSai", 0)]
    public class PopupTaskResultMediator : VeryMediator
    {
        /// <summary>
        /// Set once the "disappear" step begins; Update lowers the stars' alpha only while it is
        /// true.
        /// </summary>
        private bool _fadeOut = false;
        public override string MediatorName => "PopupTaskResultMediator";
        private GComponent _mainView;
        private Controller _taskTxtVisible;
        private GLoader3D _starsLoader;
        private StarsWidget _starWidget;
        private ChallengeResult _scoreResult;

        public override async void OnCreate()
        {
            ViewComponent.MakeFullScreen();
            _mainView = ViewComponent.GetChildAt(0).asCom;
            _taskTxtVisible = _mainView.GetController("taskTxtVisible");
            _starsLoader = _mainView.GetChildByPath("stars.stars").asLoader3D;
            _starWidget = new StarsWidget(_starsLoader);
        }

        public override async void OnRegister(object[] args)
        {
            base.OnRegister(args);
            // args[0] must be a ChallengeResult; it supplies the star type and the per-mission
            // completion flags.
            _scoreResult = (ChallengeResult)args[0];
            await _starWidget.Init();
            // Clears all three ticks so ticks set on an earlier showing do not carry over.
            ResetTickAnim();
            // This subscription is paired with the unsubscribe in OnRemove.
            AppModule.onUpdate += Update;
            _fadeOut = false;
            _taskTxtVisible.SetSelectedPage("false");

            _starWidget.PlayAnimation("daiji", false);
            _starWidget.Alpha = 1;
            var scratch2DProxy = VeryFacade.Instance.RetrieveProxy("Scratch2DProxy") as Scratch2DProxy;
            var cgsData = scratch2DProxy.GetCGSData();
            if (cgsData != null)
            {
                var desc = cgsData.TaskDescriptionObj.normalDes;
                // At most three task texts are filled, which matches the three task widgets.
                for (int i = 0; i < 3 && i < desc.Count; i++)
                {
                    var taskTxt = _mainView.GetChildByPath(string.Format("task{0}.labTask", i + 1)).asTextField;
                    if (taskTxt != null)
                    {
                        taskTxt.text = desc[i];
                    }
                }
            }
            _taskTxtVisible.SetSelectedPage("true");
            // Timeline after the texts appear: ticks at 750 ms, stars right after, fade at about
            // 3750 ms, hide at about 4250 ms, then the result popup opens.
            await FSTask.Delay(750);
            PlayTickAnim(3);

            PlayStarAnim();
            await FSTask.Delay(3000);

            _taskTxtVisible.SetSelectedPage("disappear");
            _fadeOut = true;

            await FSTask.Delay(500);
            Hide();

            await Facade.ShowWindowAsync("PopupChallengeResult.ChuangGuanSai", new object[] { _scoreResult });
        }

        public override void OnRemove()
        {
            base.OnRemove();
            AppModule.onUpdate -= Update;
        }

        private void Hide()
        {
            (ViewComponent as PopupWindow).Hide();
        }

        private void Update()
        {
            if (_fadeOut)
            {
                // Alpha falls by 4 per second, so fading from 1 to 0 takes about 0.25 s, which
                // fits inside the 500 ms wait before Hide.
                _starWidget.Alpha -= 4 * Time.deltaTime;
                // Once alpha reaches 0 it is held at 0 and the fade stops.
                if (_starWidget.Alpha <= 0)
                {
                    _fadeOut = false;
                    _starWidget.Alpha = 0;
                }
            }
        }

        private async void PlayTickAnim(int cnt)
        {
            // Capped at three because only task1 to task3 exist; missionCompleteFlag must have at
            // least cnt entries.
            if (cnt > 3)
                cnt = 3;
            for (var i = 0; i < cnt; i++)
            {
                var taskDesWidget = _mainView.GetChildByPath(string.Format("task{0}", i + 1)).asCom;
                var completed = taskDesWidget.GetController("completed");
                if (_scoreResult.missionCompleteFlag[i])
                    completed.SetSelectedPage("true");
            }
            // One tick sound plays for the whole batch, even when no mission was completed.
            AudioUtil.PlaySound("audio/duiHaoAppear.mp3");
        }

        private void ResetTickAnim()
        {
            for (var i = 0; i < 3; i++)
            {
                var taskDesWidget = _mainView.GetChildByPath(string.Format("task{0}", i + 1)).asCom;
                var completed = taskDesWidget.GetController("completed");
                completed.SetSelectedPage("false");
            }
        }

        private async void PlayStarAnim()
        {
            _starWidget.PlayBigStarAnimation(_scoreResult.starType);
            string music = GetStarMusicKey(_scoreResult.starType);
            // The star sound starts 700 ms after the big-star animation begins.
            await FSTask.Delay(700);
            AudioUtil.PlaySound(music);
        }

        private string GetStarMusicKey(string starType)
        {
            switch (starType)
            {
                case "1": return "audio/oneStar.mp3";
                case "2": return "audio/twoStars.mp3";
                // "3plus" uses the same sound as three stars, and an unknown type gives an empty
                // path.
                case "3":
                case "3plus": return "audio/threeStars.mp3";
                default: return "";
            }
        }
    }
}

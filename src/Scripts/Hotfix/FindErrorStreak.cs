/*
 * Keeps a count of consecutive correct taps and shows it on the "streak" child of the component
 * passed in. Every assignment to CurrentStreak redraws at once: a count below 1 hides the badge,
 * and any other count picks a controller page by range, plays its transitions and writes the
 * number. A repeating 0.3 s timer fades the badge out once one second has passed since the last
 * show. showTime doubles as a flag, with -1 meaning no fade is pending. Dispose has to be called
 * to remove the timer.
 */
using FairyGUI;


using UnityEngine;



namespace Scripts.Hotfix

{
    /// <summary>

    /// 连对控制器

    /// </summary>

    public class FindErrorStreak

    {

        private GComponent _root;

        private GComponent streakAnimation;

        /// <summary>

        /// 当前连对数

        /// </summary>

        public int CurrentStreak

        {

            get { return _currentStreak; }

            // The setter replays the animation on every assignment, even when the value is
            // unchanged, and assigning 0 hides the badge.
            set

            {

                _currentStreak = value;

                ShowStreakAnimation();

            }

        }



        private int _currentStreak = 0;



        /// <summary>
        /// Seconds the badge stays fully visible after the last show before the fade starts.
        /// </summary>
        private float hideInteral = 1f;



        /// <summary>
        /// Holds the realtimeSinceStartup of the last show, or -1 once the fade has started, so the
        /// timer starts at most one fade per show.
        /// </summary>
        private float showTime = 0f;



        public FindErrorStreak(GComponent parent)

        {

            _root = parent;

            if (streakAnimation == null)

            {

                streakAnimation = _root.GetChild("streak").asCom;

            }



            streakAnimation.visible = false;



            // Removing before adding keeps the callback from being registered twice. With a repeat
            // count of 0, the timer runs every 0.3 s until Dispose removes it.
            Timers.inst.Remove(OnTimerUpdate);

            Timers.inst.Add(0.3f, 0, OnTimerUpdate);

        }



        private void OnTimerUpdate(object param)

        {

            // 禁用连对动画

            if (showTime == -1) return;



            // 延时消失

            if (Time.realtimeSinceStartup - showTime >= hideInteral)

            {

                // Clearing the flag before starting the tween stops later ticks from starting a
                // second fade.
                showTime = -1;

                // Fades alpha from 1 to 0 over one second. The tween targets streakAnimation, so
                // GTween.Kill in ShowStreakAnimation can cancel it when a new correct tap arrives
                // mid-fade.
                GTween.To(1f, 0f, 1f).SetTarget(streakAnimation).OnUpdate((t) =>

                 {

                     streakAnimation.alpha = t.value.x;

                 });

            }

        }



        public void Dispose()

        {

            Timers.inst.Remove(OnTimerUpdate);

        }



        /// <summary>

        /// 显示对应连对动画

        /// </summary>

        private void ShowStreakAnimation()

        {

            // Zero or negative counts hide the badge at once and leave showTime alone.
            if (_currentStreak < 1)

            {

                streakAnimation.visible = false;

                return;

            }



            // Restarts the hide clock, so the badge stays up for one second after the latest
            // correct tap.
            showTime = Time.realtimeSinceStartup;



            GComponent targetStreakAnimation;

            GTextField targetNum = null;



            // Cancels any running fade and restores full opacity before the new page is shown.
            GTween.Kill(streakAnimation);

            streakAnimation.visible = true;

            streakAnimation.alpha = 1f;



            var ctrl = streakAnimation.GetController("streakState");



            string pageName = "";



            // The count is mapped to a page: 1 to state1, 3 to state2, 7 to state5, 12 to state10,
            // 18 to state15 and 25 to state20. The check for 1 is a separate if, and no branch of
            // the chain below matches 1, so state1 stays selected.
            if (_currentStreak == 1)

            {

                pageName = "state1";

            }

            if (_currentStreak >= 2 && _currentStreak <= 4)

            {

                pageName = "state2";

            }

            else if (_currentStreak >= 5 && _currentStreak <= 9)

            {

                pageName = "state5";

            }

            else if (_currentStreak >= 10 && _currentStreak <= 14)

            {

                pageName = "state10";

            }

            else if (_currentStreak >= 15 && _currentStreak <= 19)

            {

                pageName = "state15";

            }

            else if (_currentStreak >= 20)

            {

                pageName = "state20";

            }



            ctrl.SetSelectedPage(pageName);



            // Each page has a child component with the same name as the page.
            targetStreakAnimation = streakAnimation.GetChild(pageName).asCom;

            if (targetStreakAnimation == null) return;



            // Below 10 the number field is at num.num_text. From 10 on it is nested one level
            // deeper, and the inner "num" component also plays its own t0 transition.
            if (_currentStreak < 10)

            {

                targetNum = targetStreakAnimation.GetChildByPath("num.num_text")?.asTextField;

            }

            else

            {

                targetNum = targetStreakAnimation.GetChildByPath("num.num.num_text")?.asTextField;

                targetStreakAnimation.GetChild("num").asCom.GetTransition("t0")?.Play();

            }



            targetStreakAnimation.GetTransition("t0")?.Play();



            // The lookups use null-conditional access, so when the text field is missing the
            // transition still plays without a number.
            if (targetNum == null) return;



            targetNum.text = _currentStreak.ToString();

        }

    }

}

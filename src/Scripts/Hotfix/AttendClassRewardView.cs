/*
 * Drives a reward badge for a lesson unit through a FairyGUI controller named "attendReward",
 * whose pages are none, countdown, double, single, weeklyFinish and weeklyFinishOut. Init runs
 * from the constructor and picks the starting page from the unit's lock state and open time.
 * SetRewardCtrlPage switches the page and writes the gold amount and time text. Update is called
 * repeatedly by the owner; it ticks the double-reward countdown and moves to single or
 * weeklyFinishOut when a window ends. The label getters return null here, so this class writes no
 * text until a subclass supplies real labels.
 */
using System;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class AttendClassRewardView
    {
        protected GComponent _viewCom;
        protected LessonLevelUnitData _unitData;
        /// <summary>
        /// Page selector shared by every method; Update and RewardCtrlPage read its selected page
        /// as the current reward state.
        /// </summary>
        protected Controller _rewardCtl;
        /// <summary>
        /// Left unassigned by this class; a subclass that sets it must do so before base.Init,
        /// because Init already calls SetRewardCtrlPage.
        /// </summary>
        protected Controller _saoGuangCtl;
        
        //## 双倍时长30分钟
        protected const int DoubleRewardTimeLong = 30 * 60 * 1000;

        /// <summary>
        /// Prepended to time texts. A subclass property initializer runs before the base
        /// constructor, so an override is already in effect during Init.
        /// </summary>
        protected virtual string TimePrefix { get; set; } = "   ";
        
        public AttendClassRewardView(GComponent viewCom, LessonLevelUnitData unitData)
        {
            _viewCom = viewCom;
            _unitData = unitData;
            // Init is virtual and runs inside the base constructor, so a subclass override
            // executes before that subclass's own constructor body.
            Init();
        }

        protected virtual void Init()
        {
            _rewardCtl = _viewCom.GetController("attendReward");
            // Start from none, so a locked unit opening more than 30 minutes from now shows no
            // reward.
            _rewardCtl.SetSelectedPage("none");
            
            var unitInfo = _unitData.unitInfo;
            var unitUser = _unitData.unitUser;
            long ts = TimeUtil.GetTimestampSecond();
            int tm = 30 * 60; // 30min.
            if (unitUser.locked)
            {
                // Seconds until the unit opens: 1200 gives countdown, 3600 leaves none, and a
                // negative value (already past) also gives countdown.
                long last = _unitData.OpenTimeWithRandomSecondsTick - ts;
                if (last <= tm)
                {
                    SetRewardCtrlPage("countdown");
                }
            }
            else
            {
                long diffSec = ts - _unitData.OpenTimeSecondsTick;
                // Within 30 minutes of opening the reward is doubled: 600 seconds after opening
                // gives double, 2000 gives single.
                string name = diffSec <= tm ? "double" : "single";
                SetRewardCtrlPage(name);
                // Runs one tick right away so the countdown label is filled before the first
                // external Update.
                Update();
            }
        }

        public virtual void SetRewardCtrlPage(string pageName)
        {
            _rewardCtl?.SetSelectedPage(pageName);
            if (pageName == "double" || pageName == "single")
            {
                GoldProxy goldProxy = VeryFacade.Instance.RetrieveProxy(nameof(GoldProxy)) as GoldProxy;
                // The amount comes from the gold model, asked for either the doubled or the normal
                // count.
                int showCount = goldProxy.model.GetAttendClassGoldCount(pageName == "double");
                GTextField goldLabel = GetCoinNumLabel();
                if (goldLabel != null)
                {
                    goldLabel.text = $"+{showCount}";
                }
                
                // In both subclasses the weekly-finish label is the same text field the countdown
                // writes to, so this blanks the last countdown digits.
                if(pageName == "single")
                {
                    // 只有原本是双倍的阶段 才需要置空时间标签
                    GTextField timeLabel = GetWeeklyFinishTimeLabel();
                    if (timeLabel != null)
                    {
                        timeLabel.text = "";
                    }
                }
                
            }
            else if (pageName == "weeklyFinish")
            {
                GTextField goldLabel = GetCoinNumLabel();
                if (goldLabel != null)
                {
                    // The weekly-finish reward shows a fixed 100, then the time left in that
                    // window.
                    goldLabel.text = $"+{100}";
                }
                RefreshWeeklyFinishTime();
            }
            else if (pageName == "weeklyFinishOut")
            {
                GTextField goldLabel = GetCoinNumLabel();
                if (goldLabel != null)
                {
                    // Outside the weekly window the amount shows 0 and the time text is cleared.
                    goldLabel.text = $"+{0}";
                }
                GTextField timeLabel = GetWeeklyFinishTimeLabel();
                if (timeLabel != null)
                {
                    timeLabel.text = "";
                }
                   
            }
            
            
        }

        protected virtual void RefreshWeeklyFinishTime()
        {
            GTextField timeLabel = GetWeeklyFinishTimeLabel();
            if (timeLabel == null) return;
            long remainMs = _unitData.WeeklyFinishRemainMs();
            timeLabel.text = TimePrefix + Homepage.FormatWeeklyFinishRemain(remainMs, true);
        }

        public string RewardCtrlPage()
        {
            return _rewardCtl.selectedPage;
        }

        protected virtual GTextField GetCoundDownLabel()
        {
            return null;
        }

        protected virtual GTextField GetCoinNumLabel()
        {
            return null;
        }

        protected virtual GTextField GetWeeklyFinishTimeLabel()
        {
            return null;
        }
        
        public virtual void Update()
        {
            // Only the double and weeklyFinish pages change over time, so every other page is left
            // untouched on each call.
            if (_rewardCtl.selectedPage == "double")
            {
                long currentMs = TimeUtil.GetTimestampMillisecond();
                // openTime is used in milliseconds here and compared against the 30-minute
                // constant, which is also in milliseconds.
                long diffMs = currentMs - _unitData.unitUser.openTime;
                if (diffMs <= DoubleRewardTimeLong)
                {
                    GTextField weekCD = GetCoundDownLabel();
                    if (weekCD != null)
                    {
                        long delta = DoubleRewardTimeLong - diffMs;
                        TimeSpan span = TimeSpan.FromMilliseconds(delta);
                        // Example: diffMs 1,000,000 leaves 800,000 ms, shown as 13:20; at exactly
                        // 30 minutes left span.Minutes is 30, so the text reads 30:00.
                        weekCD.text = $"{TimePrefix}{span.Minutes:D2}:{span.Seconds:D2}";
                        // Minutes and seconds both read 0 once less than a second remains, which
                        // ends the double phase; without a countdown label the switch waits for
                        // the else branch below.
                        if (span.Minutes == 0 && span.Seconds == 0)
                        {
                            SetRewardCtrlPage("single");
                        }
                    }
                }
                else
                {
                    SetRewardCtrlPage("single");
                }
            }
            else if (_rewardCtl.selectedPage == "weeklyFinish")
            {
                // Leaving the window switches to weeklyFinishOut and stops, since that page has no
                // time text to refresh.
                if (!_unitData.IsWithinWeeklyFinishWindow())
                {
                    SetRewardCtrlPage("weeklyFinishOut");
                    return;
                }
                RefreshWeeklyFinishTime();
            }
        }
    }
} 

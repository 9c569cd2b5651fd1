/*
 * Base for mediators that add quest widgets to a view and track study activity while a
 * weekly-study quest is open. OnRegister picks the current weekly-study quest if the subclass
 * accepts it, initializes every widget with it or null, and calls OnEnterQuest. OnRemove calls
 * OnLeaveQuest only if a quest was entered, then uninitializes the widgets. When NeedCheckActive
 * is true, app pause and resume notifications open and close rest periods, and so does a per-frame
 * check for 60 s without touch, key or Android soft-keyboard input. Each rest is reported to the
 * quest manager with its type and duration.
 */
using System.Collections.Generic;
using FairyGUI;
using Dravilix.Morton3D.Runtime;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Creation.Editor;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;


namespace Scripts.Hotfix
{
    public abstract class QuestInjectMediator : VeryMediator
    {
        private static readonly string[] sNotificationInterests = new string[]
        {
            "APP_RESUME",
            "APP_PAUSE"
        };
        
        /// <summary>
        /// OnCreate adds exactly one widget, and subclasses index [0], so their overrides call
        /// base.OnCreate first.
        /// </summary>
        protected List<QuestWidget> _questWidgets = new List<QuestWidget>();
        protected AppProxy _appProxy;
        
        /// <summary>
        /// True only between OnEnterQuest and OnLeaveQuest. It guards notification handling and the
        /// leave call in OnRemove.
        /// </summary>
        protected bool _inQuest = false;
        protected Quest _quest;

        /// <summary>
        /// realtimeSinceStartup of the last detected input, or of quest entry or the end of a rest.
        /// </summary>
        private float _lastActiveTime;
        private float _restStartTime;
        /// <summary>
        /// Wall-clock milliseconds at rest start, sent with the end report.
        /// </summary>
        private long _restStartTimestamp;
        private bool _isResting = false;
        /// <summary>
        /// Type of the open rest: true for idle in foreground, false for app pause.
        /// </summary>
        private bool _isForegroundNoInput = false;
        private const float _noActiveThreshold = 60; // 无操作时间阈值（秒）

        /// <summary>
        /// Off by default, so the base ignores pause, resume and idle input unless a subclass
        /// enables it. UpdateBackgroundCheck is still subscribed but returns at once.
        /// </summary>
        protected virtual bool NeedCheckActive => false;
        
        public override string[] ListNotificationInterests()
        {
            return sNotificationInterests;
        }

        public override void OnCreate()
        {
            _questWidgets.Add(QuestWidget.Create());
        }
        
        public sealed override void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            _inQuest = false;
            // The quest is chosen only at registration; a weekly quest that becomes current later
            // is not picked up by this method.
            Quest quest = IsInTargetQuest(_appProxy.QuestManager.CurrentWeeklyStudyQuest) ? _appProxy.QuestManager.CurrentWeeklyStudyQuest : null;
            foreach (var questWidget in _questWidgets)
            {
                questWidget.Init(quest);
            }
            if (quest != null)
            {
                _inQuest = true;
                _quest = quest;
                OnEnterQuest();
            }
        }

        public sealed override void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            if (_inQuest)
            {
                _inQuest = false;
                OnLeaveQuest();
            }
            foreach (var questWidget in _questWidgets)
            {
                questWidget.UnInit();
            }
        }

        /// <summary>
        /// Pause and resume are ignored when no quest is entered or activity tracking is off.
        /// </summary>
        public override void HandleNotification(INotification notification)
        {
            if (!_inQuest || !NeedCheckActive)
            {
                return;
            }
            switch (notification.Name)
            {
                case "APP_PAUSE":
                    // An app pause always opens a background rest.
                    EnterRest(false);
                    break;
                case "APP_RESUME":
                    LeaveRest();
                    break;
                default: 
                    return;
            }
        }

        /// <summary>
        /// Idle time counts from entry, and the per-frame idle check is subscribed here.
        /// </summary>
        protected virtual void OnEnterQuest()
        {
            _lastActiveTime = Time.realtimeSinceStartup;
            AppModule.onUpdate += UpdateBackgroundCheck;
            TimeUtil.ResetPaused();
        }

        protected virtual void OnLeaveQuest()
        {
            _appProxy.QuestManager.TrackExitQuest(_quest);
            AppModule.onUpdate -= UpdateBackgroundCheck;
        }
        
        protected virtual bool IsInTargetQuest(Quest quest)
        {
            return quest != null;
        }
        
        /// <summary>
        /// A call of the same type while resting does nothing. A call of the other type first
        /// closes the open rest through LeaveRest, so rest periods never overlap.
        /// </summary>
        private void EnterRest(bool isForegroundNoInput)
        {
            if (_isResting)
            {
                if (_isForegroundNoInput == isForegroundNoInput)
                {
                    // 同样的情况，不需要任何处理
                    return;
                }
                // 结束上一个暂停期
                LeaveRest();
            }
            _isResting = true;
            _isForegroundNoInput = isForegroundNoInput;
            _restStartTime = Time.realtimeSinceStartup;
            _restStartTimestamp = TimeUtil.GetTimestampMillisecond();
            string reportRestType = isForegroundNoInput ? "foreground" : "background";
            _appProxy.QuestManager.ReportBeginLeaveLearning(reportRestType);
            MortonLog.Info("Enter rest by " + reportRestType);
            if (isForegroundNoInput)
            {
                TimeUtil.NoInputStart();
            }
        }

        /// <summary>
        /// Does nothing when no rest is open, so repeated resume notifications report only once.
        /// </summary>
        private void LeaveRest()
        {
            if (_isResting)
            {
                _isResting = false;
                _lastActiveTime = Time.realtimeSinceStartup;
                MortonLog.Info("Leave reset " + (_isForegroundNoInput ? "foreground" : "background"));
                // Example: a rest from realtime 100.0 to 112.5 gives 12500 ms.
                int restDurationMs = Mathf.RoundToInt((Time.realtimeSinceStartup - _restStartTime) * 1000);
                long endTimestamp = _restStartTimestamp;
                // 由于无操作检测是一段时间后切换的，我们需要把离开时间调回去
                if (_isForegroundNoInput)
                {
                    // The 60000 ms matches _noActiveThreshold of 60 s. Example: a measured 12500
                    // ms foreground rest is reported as 72500 ms, and the start timestamp is
                    // shifted 60 s earlier.
                    restDurationMs += 60000;
                    endTimestamp -= 60000;
                }
                // The timestamp passed is the rest start in milliseconds, shifted for foreground
                // rests as above.
                _appProxy.QuestManager.ReportEndLeaveLearning(_isForegroundNoInput ? "foreground" : "background", restDurationMs, endTimestamp);
                if (_isForegroundNoInput)
                {
                    TimeUtil.NoInputEnd();
                }
                else
                {
                    TimeUtil.OnApplicationPaused(false);
                }
            }
        }
        
        private void UpdateBackgroundCheck()
        {
            if (!NeedCheckActive)
            {
                return;
            }
            // Any touch on the FairyGUI stage or any held key counts as activity.
            bool active = Stage.inst.touchCount > 0 || Input.anyKey;
            // 如果软键盘显示，则认为用户有输入
            if (UnityEngine.Application.platform == RuntimePlatform.Android && !UnityEngine.Application.isEditor)
            {
                if (TouchScreenKeyboard.visible)
                {
                    active = true;
                }
            }
            if (_isResting)
            {
                // 前台无操作休息则判断开始有输入，后台切换就忽略
                if (_isForegroundNoInput && active)
                {
                    _lastActiveTime = Time.realtimeSinceStartup;
                    LeaveRest();
                }
                return;
            }
            if (active)
            {
                _lastActiveTime = Time.realtimeSinceStartup;
            }
            else
            {
                // Example: last input at 30.0 and now at 91.0 gives 61 ≥ 60, so a foreground rest
                // opens. Later frames return at the resting branch above, so it opens once.
                float remainSeconds = Time.realtimeSinceStartup - _lastActiveTime;
                if (remainSeconds >= _noActiveThreshold)
                {
                    // 未活跃超过阈值，则进入前台的休息
                    EnterRest(true);
                }
            }
        }
    }
}

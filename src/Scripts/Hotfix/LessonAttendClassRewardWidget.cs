/*
 * Lesson-page version of the attend-class reward. The amount goes to goldLabel.cnt, while the
 * countdown and weekly-finish time share goldLabel.time and keep the base three-space prefix.
 * After base.Init, an attended but unfinished unit with the weekly-finish reward open switches to
 * weeklyFinish or weeklyFinishOut, as the homepage button does, but without the saoGuang
 * highlight.
 */
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class LessonAttendClassRewardWidget : AttendClassRewardView
    {
        /// <summary>
        /// Exposes the wrapped component to callers, since the base class keeps the field
        /// protected.
        /// </summary>
        public GComponent ViewCom => _viewCom;
        public LessonAttendClassRewardWidget(GComponent viewCom, LessonLevelUnitData unitData) : base(viewCom, unitData)
        {
        }

        protected override GTextField GetCoundDownLabel()
        {
            return _viewCom.GetChildByPath("goldLabel.time").asTextField;
        }

        protected override GTextField GetCoinNumLabel()
        {
            return _viewCom.GetChildByPath("goldLabel.cnt").asTextField;
        }

        protected override GTextField GetWeeklyFinishTimeLabel()
        {
            return _viewCom.GetChildByPath("goldLabel.time").asTextField;
        }

        protected override void Init()
        {
            base.Init();
            if (_unitData.unitUser.attendTime > 0 && !_unitData.IsFinished)
            {
                GoldProxy goldProxy = VeryFacade.Instance.RetrieveProxy(nameof(GoldProxy)) as GoldProxy;
                if (goldProxy != null && goldProxy.model.IsWeeklyFinishRewardOpen)
                {
                    SetRewardCtrlPage(_unitData.IsWithinWeeklyFinishWindow() ? "weeklyFinish" : "weeklyFinishOut");
                }
            }
        }
    }
}

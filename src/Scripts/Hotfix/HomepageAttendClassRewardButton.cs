/*
 * Homepage button version of the attend-class reward. The countdown and weekly-finish time both
 * write to the "countDown.title" text, the gold amount goes to "cnt", and no time prefix is used.
 * It adds a "saoGuang" controller that reads "true" only while the page is double, kept in step by
 * overriding SetRewardCtrlPage.
 */
using FairyGUI;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class HomepageAttendClassRewardButton : AttendClassRewardView
    {
        protected override string TimePrefix { get; set; } = "";
        public HomepageAttendClassRewardButton(GComponent viewCom, LessonLevelUnitData unitData) : base(viewCom, unitData)
        {
        }

        protected override GTextField GetCoundDownLabel()
        {
            return _viewCom.GetChildByPath("countDown.title").asTextField;
        }


        protected override GTextField GetCoinNumLabel()
        {
            return _viewCom.GetChild("cnt").asTextField;
        }

        protected override GTextField GetWeeklyFinishTimeLabel()
        {
            return _viewCom.GetChildByPath("countDown.title").asTextField;
        }

        protected override void Init()
        {
            // Assigned before base.Init because base.Init calls the overridden SetRewardCtrlPage,
            // which sets this controller.
            _saoGuangCtl = _viewCom.GetController("saoGuang");
            _saoGuangCtl.SetSelectedPage("false");
            base.Init();
            // For a unit that has been attended but not finished, with the weekly-finish reward
            // open, this replaces the page base.Init chose.
            if (_unitData.unitUser.attendTime > 0 && !_unitData.IsFinished)
            {
                GoldProxy goldProxy = VeryFacade.Instance.RetrieveProxy(nameof(GoldProxy)) as GoldProxy;
                if (goldProxy != null && goldProxy.model.IsWeeklyFinishRewardOpen)
                {
                    SetRewardCtrlPage(_unitData.IsWithinWeeklyFinishWindow() ? "weeklyFinish" : "weeklyFinishOut");
                }
            }
        }

        public override void SetRewardCtrlPage(string pageName)
        {
            base.SetRewardCtrlPage(pageName);
            // Every page change re-evaluates the highlight, so leaving double always turns it off.
            _saoGuangCtl?.SetSelectedPage(pageName == "double" ? "true" : "false");
        }
    }
}

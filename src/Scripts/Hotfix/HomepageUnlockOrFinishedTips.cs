/*
 * Tips panel that shows either the next-week unlock time or an all-finished state, and contains a
 * button leading to the store. Owners call UpdateContent whenever the quest unlock time may have
 * changed. The wrap argument splits the unlock time and the message onto two lines for narrow
 * layouts. The store button opens the player customisation view only after the cupboard list has
 * entries, and otherwise shows a wait hint.
 */
using System;
using Scripts.Hotfix.Proxies;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    internal class HomepageUnlockOrFinishedTips
    {
        /// <summary>
        /// The fields are public so owners can read root sizes and adjust the text formats
        /// directly.
        /// </summary>
        public readonly FairyGUI.GComponent root;
        public readonly FairyGUI.Controller tipsCtrl;
        public readonly FairyGUI.Controller ignoreBgCtrl;
        public readonly FairyGUI.GTextField nextWeekTips;
        public readonly FairyGUI.GTextField miscTips;
        public readonly HomepageBgContainer tipsBgContainer;

        public HomepageUnlockOrFinishedTips(FairyGUI.GComponent component, bool ignoreBg = false)
        {
            root = component;
            tipsCtrl = component.GetController("tips");
            ignoreBgCtrl = component.GetController("ignoreBg");
            nextWeekTips = component.GetChild("nextWeekTips").asTextField;
            miscTips = component.GetChild("miscTips").asTextField;
            tipsBgContainer = new HomepageBgContainer(component.GetChild("bg").asCom);

            // Index 1 hides the background state and index 0 keeps it, as chosen by the owner at
            // construction.
            ignoreBgCtrl.selectedIndex = ignoreBg ? 1 : 0;

            FairyGUI.GButton btnGotoStore = component.GetChild("btnGotoStore").asButton;
            btnGotoStore.onClick.Add(OnGotoStoreButtonClicked);
        }

        public void UpdateContent(bool wrapNextWeekTips = false)
        {
            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            // A positive unlock time selects existNextWeekCourse; zero or less selects allFinished
            // and leaves the tips text unchanged.
            if (appProxy.QuestManager.NextWeekStudyUnlockTime > 0)
            {
                tipsCtrl.selectedPage = "existNextWeekCourse";
                DateTime dt = TimeUtil.TimeStampMillisecondsToDateTime(appProxy.QuestManager.NextWeekStudyUnlockTime);
                if (wrapNextWeekTips)
                {
                    // Hours and minutes are padded to two digits, so 9:05 shows as 09:05.
                    nextWeekTips.text = $"{dt.Month}月{dt.Day}日 {dt.Hour:D2}:{dt.Minute:D2}\n准时解锁下周任务";
                }
                else
                {
                    nextWeekTips.text = $"{dt.Month}月{dt.Day}日 {dt.Hour:D2}:{dt.Minute:D2} 准时解锁下周任务";
                }
            }
            else
            {
                tipsCtrl.selectedPage = "allFinished";
            }
        }

        private void OnGotoStoreButtonClicked()
        {
            var p3dProxy = VeryFacade.Instance.RetrieveProxy("Player3DProxy") as Player3DProxy;
            // An empty cupboard list is treated as store data still loading, so a hint is shown
            // instead of navigating.
            if (p3dProxy.CupboardEquipList.Count == 0)
            {
                VeryFacade.Instance.ShowHint("正在拉取商城数据，请稍等片刻吧");
            }
            else VeryFacade.Instance.NavigateView("PlayerCustomUI.3DPlayer", 2);
        }
    }
}

/*
 * A contest or exam entry tile. SetContent clears the dot, waits for the new-comment and
 * latest-paper requests, then shows the dot when there is a new comment or a paper created after
 * the last check. For an assessment paper it also shows a bubble on the parent, unless the stored
 * unit id for this user matches that paper's. Clicking while the bubble is shown stores the unit
 * id, then opens the exam paper list if navigation is allowed.
 */
using FairyGUI;
using IDEGUI;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using UnityEngine;

namespace Scripts.Hotfix
{
    internal class HomepageSpecialItem : StatusItem
    {
        private Controller dotController;
        private Controller bubbleController;
        private AppProxy appProxy;
        /// <summary>
        /// Suffixed with the user id in the constructor, e.g. user 42 gives "assess_bubble_42", so
        /// each user dismisses the bubble separately.
        /// </summary>
        private string assessBubbleKey="assess_bubble";
        public HomepageSpecialItem(GComponent root) : base(root)
        {
            appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            assessBubbleKey += string.Format("_{0}",appProxy.UserId);
            dotController = root.GetController("dot");
            bubbleController=CacheBubbleController();
            // The click goes on the icon child when there is one, otherwise on the whole tile.
            if (root.GetChild("icon")!=null)
            {
                root.GetChild("icon").RegisterClick(OnClickSpecialItem);
            }
            else
            {
                root.RegisterClick(OnClickSpecialItem);
            }
        }

        protected override async void SetContent(IProxy proxy)
        {
            // Cleared before the awaits so a stale dot doesn't show while the requests run.
            dotController.selectedIndex = 0;
            await appProxy.GetExamNewCommentData();
            await appProxy.GetLatestExamPaper();
            bool showNewPaper=appProxy.GetLastCheckPaperCreateTime() < appProxy.ExamLatestPaper.createTime;
            dotController.selectedIndex = (appProxy.NeedShowNewCommentTag() || showNewPaper) ? 1 : 0;
            if (appProxy.ExamLatestPaper.unitType == UnitTypeDefine.Assessment)
            {
                // The bubble counts as dismissed only when the stored unit id equals this paper's;
                // a newer assessment brings it back.
                bool clicked= PlayerPrefs.HasKey(assessBubbleKey) && PlayerPrefs.GetInt(assessBubbleKey) == appProxy.ExamLatestPaper.unitId;
                bubbleController.selectedIndex=(!clicked&&showNewPaper) ? 1 : 0;
            }
        }

        /// <summary>
        /// Virtual so a subclass can take the bubble controller from somewhere else; by default it
        /// comes from the tile's parent.
        /// </summary>
        protected virtual Controller CacheBubbleController()
        {
            return root.parent.GetController("show_assess_bubble");
        }

        protected virtual void OnClickSpecialItem()
        {
            if (bubbleController.selectedIndex == 1)
            {
                // The unit id is stored before the navigation check, so the bubble stays dismissed
                // even when navigation is refused.
                PlayerPrefs.SetInt(assessBubbleKey,appProxy.ExamLatestPaper.unitId);
            }
            var proxy = Facade.RetrieveProxy("HomepageProxy") as HomepageProxy;
            if (!proxy.model.AllowNavigate("ExamPaperList"))
                return;
            UniversalEventTrack.TrackCodingMajorContestClick();
            Facade.NavigateView("PaperList.Exam","HomepageView.Universal");
        }
    }
}

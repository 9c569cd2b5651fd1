/*
 * Controls the toolbar's live-class entry and the bubble above it. UpdateLiveBubble chooses the
 * bubble page from the open and upcoming live infos held by HomepageProxy, and passes the open
 * ones through LiveProxy.GetServeLiveInfos first. Activate and OnClicked report show and click
 * analytics for the first such live. While the bubble is visible, the base hover handling is
 * skipped.
 */
using PureMVC.Interfaces;
using FairyGUI;
using VeryFS.Framework.Runtime.MVC;
using Spine.Unity;
using UnityEngine;
using VeryFS.Utilities.Async;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 首页工具栏-直播入口
    /// </summary>
    internal class HomepageToolLiveItem : ToolbarItem
    {
        
        /// <summary>
        /// The bubble found under root as "liveBubble", hidden until UpdateLiveBubble finds a live.
        /// Its "type" controller is set to the pages "exist" and "will".
        /// </summary>
        private GComponent liveBubble;
        private Controller liveBubbleCtrl;
        private GTextField liveCountText;

        public HomepageToolLiveItem(GComponent root) : base(root, "直播")
        {
            liveBubble = root.GetChild("liveBubble").asCom;
            liveBubble.visible = false;
            liveBubbleCtrl = liveBubble.GetController("type");
            // The count label inside the bubble's "exist" child.
            liveCountText = liveBubble.GetChild("exist").asCom.GetChild("title").asTextField;
        }

        public void UpdateLiveBubble()
        {
            HomepageProxy model = VeryFacade.Instance.RetrieveProxy("HomepageProxy") as HomepageProxy;
            LiveProxy liveProxy = VeryFacade.Instance.RetrieveProxy("LiveProxy") as LiveProxy;
            // Open lives are filtered through LiveProxy before they are counted. For example, two
            // remaining lives show "你有2个直播" on the exist page.
            var opendInfos = model.GetOpenedLiveInfos();
            opendInfos = liveProxy.GetServeLiveInfos(opendInfos);
            if (opendInfos.Length > 0)
            {
                liveBubble.visible = true;
                liveBubbleCtrl.SetSelectedPage("exist");
                liveCountText.text = string.Format("你有{0}个直播", opendInfos.Length);
            }
            else
            {
                // Only when no open live remains does it check the upcoming ones, taken as
                // HomepageProxy returns them, to show the "will" page. With neither, the bubble is
                // hidden.
                var willOpenInfos = model.GetWillOpenLiveInfos();
                if (willOpenInfos.Length > 0)
                {
                    liveBubble.visible = true;
                    liveBubbleCtrl.SetSelectedPage("will");
                }
                else
                {
                    liveBubble.visible = false;
                }
            }
        }

        public override void Activate()
        {
            base.Activate();
            HomepageProxy model = VeryFacade.Instance.RetrieveProxy("HomepageProxy") as HomepageProxy;
            var opened = model.GetOpenedLiveInfos();
            var willOpenInfos = model.GetWillOpenLiveInfos();
            LiveProxy liveProxy = VeryFacade.Instance.RetrieveProxy("LiveProxy") as LiveProxy;
            opened = liveProxy.GetServeLiveInfos(opened);
            willOpenInfos = liveProxy.GetServeLiveInfos(willOpenInfos);
            // Picks the first open live, else the first upcoming one, else null, with both lists
            // filtered through LiveProxy. The choice is tracked with the current activateIndex.
            LiveInfo liveInfo = opened.Length > 0 ? opened[0] : (willOpenInfos.Length > 0 ? willOpenInfos[0] : null);
            UniversalEventTrack.TrackCodingLiveEntranceShow(model.model.activateIndex, liveInfo);
        }

        protected override void OnClicked()
        {
            // Runs the base click handling first, then tracks the click using the same choice of
            // live as Activate.
            base.OnClicked();
            HomepageProxy model = VeryFacade.Instance.RetrieveProxy("HomepageProxy") as HomepageProxy;
            var opened = model.GetOpenedLiveInfos();
            var willOpenInfos = model.GetWillOpenLiveInfos();
            LiveProxy liveProxy = VeryFacade.Instance.RetrieveProxy("LiveProxy") as LiveProxy;
            opened = liveProxy.GetServeLiveInfos(opened);
            willOpenInfos = liveProxy.GetServeLiveInfos(willOpenInfos);
            LiveInfo liveInfo = opened.Length > 0 ? opened[0] : (willOpenInfos.Length > 0 ? willOpenInfos[0] : null);
            UniversalEventTrack.TrackCodingLiveEntranceClick(model.model.activateIndex, liveInfo);
        }

        protected override void OnRollover()
        {
            // While the bubble is showing, rollover does nothing, so the base hover handling runs
            // only when the bubble is hidden.
            if(this.liveBubble.visible)
            {
            }
            else
            {
                base.OnRollover();
            }
        }

        protected override void OnRollout()
        {
            // Mirrors OnRollover, so rollout is skipped under the same condition.
            if (this.liveBubble.visible)
            {
            }
            else
            {
                base.OnRollout();
            }
        }
    }
}

/*
 * Binds one live-class record to a list item, setting its title, its "state" page and its click
 * action. The constructor stores the item and calls UpdateData, which can be called again to
 * rebind new data. unitInfo is never assigned in this class and is only read for click tracking.
 */
using FairyGUI;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>关联直播条</summary>
    public class ServiceLiveBar
    {
        public LiveClassInfo liveClassInfo;
        GObject liveBarObj;
        public UnitItemMoton unitInfo;
        string TAG = "RelatedLiveBar";

        public ServiceLiveBar(LiveClassInfo liveInfo, GObject item)
        {
            liveBarObj = item;
            UpdateData(liveInfo);
        }

        public void UpdateData(LiveClassInfo liveInfo)
        {
            liveClassInfo = liveInfo;

            var bar = liveBarObj.asCom;
            bar.GetChild("title").asTextField.text = liveInfo.liveName;
            var stateCtrl = bar.GetController("state");

            // Waiting shows the locked page with the start time from a millisecond timestamp as
            // MM/dd HH:mm. Finish picks uploading or review depending on whether a record URL
            // exists. Any other status leaves the page unchanged.
            if (liveInfo.status == eLiveStatus.Waiting)
            {
                stateCtrl.SetSelectedPage("locked");
                var timeStr = TimeUtil.TimeStampMillisecondsToDateTime(liveInfo.courseTime).ToString("MM/dd HH:mm");
                bar.GetChild("time").asTextField.text = timeStr + " 开播";
            }
            else if (liveInfo.status == eLiveStatus.Living)
            {
                stateCtrl.SetSelectedPage("live");
            }
            else if (liveInfo.status == eLiveStatus.Finish)
            {
                stateCtrl.SetSelectedPage(string.IsNullOrEmpty(liveInfo.recordUrl) ? "uploading" : "review");
            }

            // Set replaces the previous handler, so repeated UpdateData calls do not stack click
            // handlers. The lambda captures this call's liveInfo.
            liveBarObj.onClick.Set((EventContext context) =>
            {
                HotLog.LogTrack(TAG, "Click Related Live, liveInfo:" + liveInfo.ToJson());
                UniversalEventTrack.TrackCodingLearningClassCardChapterCardClick(unitInfo, "live", "live",liveInfo);
                // Stopping propagation keeps the click from reaching the enclosing item.
                context.StopPropagation();
                switch (liveInfo.status)
                {
                    case eLiveStatus.Waiting:
                        VeryFacade.Instance.ShowHint("直播还未开始");
                        return;
                    case eLiveStatus.Living:
                         {
                            // Morton and pre-small-class lives go through the prepare view with
                            // EnterLiveMode set to 2. Other lives open the live room directly.
                            if (liveInfo.isMortonLive || liveInfo.isPreSmallClassLive)
                            {
                                var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                                appProxy.EnterLiveMode = 2;
                                VeryFacade.Instance.NavigateView("LiveRoomPrepare.Main", new object[] { liveInfo });
                            }
                            else
                                VeryFacade.Instance.NavigateView("LiveRoom.Main", new object[] { liveInfo });
                            
                            return;
                        }
                    case eLiveStatus.Finish:
                        {
                            var liveProxy = VeryFacade.Instance.RetrieveProxy("LiveProxy") as LiveProxy;
                            // A finished live without a record URL only shows a hint. Otherwise
                            // replay starts with EnterLiveMode set to 2.
                            if (string.IsNullOrEmpty(liveInfo.recordUrl))
                            {
                                VeryFacade.Instance.ShowHint("回放正在生成中，请耐心等待");
                            }
                            else
                            {
                                var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                                appProxy.EnterLiveMode = 2;
                                liveProxy.ReplayLiveClass(liveInfo);
                            }
                            return;
                        }
                }
            });
        }
    }
}

/*
 * Sends analytics events for a tip bubble being shown and closed. Each method takes the common
 * tracking properties from the registered AppProxy and passes them to SensorsDataAPI.Track under a
 * fixed event name.
 */
using VeryFS.Framework.Runtime.MVC;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    public class FeedbackTrack
    {
        private const string TAG = "[FeedbackTrack]";

        /// <summary>
        /// 纠错反馈场景神经元-气泡实现-气泡组件
        ///显示气泡组件的时候上报
        /// </summary>
        /// <param name="tipId">提示语唯一标识</param>
        public static void TrackShow(long tipId)
        {
            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            Dictionary<string, object> bufferMap = appProxy.BuildCommonTrackProperties(true);
            // The key sent is tipsId, not the parameter name tipId.
            bufferMap["tipsId"] = tipId;
            SensorsAnalytics.SensorsDataAPI.Track("learning_class_commonquestion_tips_show", bufferMap);
        }

        /// <summary>
        /// 纠错反馈场景神经元-气泡实现-气泡组件
        ///关闭气泡的时候上报
        /// </summary>
        public static void TrackHide()
        {
            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            Dictionary<string, object> bufferMap = appProxy.BuildCommonTrackProperties(true);
            SensorsAnalytics.SensorsDataAPI.Track("learning_class_commonquestion_tips_close", bufferMap);
        }
    }
}

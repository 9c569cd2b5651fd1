using System.Collections.Generic;

namespace Scripts.Hotfix.Proxies
{
    public partial class MortonLearningProxy
    {
        /// <summary>
        /// Tracks a run of the pupil's code that ended in an error: its code, how long it ran,
        /// the creation mode and whether it ran on hardware or in block mode.
        /// </summary>
        public void TrackRunErrorCode(bool isHomeWork, string errorCode, int costSec, string creationMode, bool isHardware, bool isUseBlockMode)
        {
            Dictionary<string, object> prop = AppProxyHandle.BuildCommonTrackProperties();
            prop["ideType"] = isHomeWork ? "homework" : "challenge";
            prop["error_code"] = errorCode;
            prop["running_duration"] = costSec;
            prop["creation_mode"] = creationMode;
            prop["is_hardware"] = isHardware;
            prop["is_block_mode"] = isUseBlockMode;
            SensorsAnalytics.SensorsDataAPI.Track("learning_class_run_error", prop);
        }
    }
}

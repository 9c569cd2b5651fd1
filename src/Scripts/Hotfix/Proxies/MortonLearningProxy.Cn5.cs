namespace Scripts.Hotfix.Proxies
{
    public partial class MortonLearningProxy
    {
        /// <summary>Tracks one code run of a class question.</summary>
        public void TrackClassRunEvent(string questionId, PythonSoftType softType, string runUuid, string detailType,
            int stageState, int stageTimeStep, string extraProperty)
        {
            var prop = AppProxyHandle.BuildCommonTrackProperties();
            prop["questionId"] = questionId;
            prop["pythonSoftType"] = (int)softType;
            prop["runUuid"] = runUuid;
            prop["detailType"] = detailType;
            prop["stageState"] = stageState;
            prop["stageTimeStep"] = stageTimeStep;
            prop["extraProperty"] = extraProperty;
            SensorsAnalytics.SensorsDataAPI.Track("learning_class_run_code", prop);
        }
    }
}

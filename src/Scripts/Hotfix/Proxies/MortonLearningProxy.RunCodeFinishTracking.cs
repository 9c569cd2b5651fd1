namespace Scripts.Hotfix.Proxies
{
    /// <summary>The form of the run-finish report that also takes the lesson's last learning state.</summary>
    public partial class MortonLearningProxy
    {
        public void TrackClassRunCodeFinish(bool isHomeWork, string errList, bool isPass, string currentCode, int costSec, string hardwareName, bool isConnected, LastLearningData last)
        {
            TrackClassRunCodeFinish(isHomeWork, errList, isPass, currentCode, costSec, hardwareName, isConnected);
        }
    }
}

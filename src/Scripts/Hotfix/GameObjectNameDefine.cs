/*
 * Names the GameObjects carrying the main AudioListener and online-class AudioSource, as writable
 * statics rather than constants.
 */
namespace Scripts.Hotfix
{
    public static class GameObjectNameDefine
    {
        public static string AudioListener = "UnityAudioListener"; // 游戏主AudioListener的GameObjectName
        public static string OnlineClassAudioSource = "OnlineClassAudioSource"; // 在线课AudioSource的GameObjectName
    }
}

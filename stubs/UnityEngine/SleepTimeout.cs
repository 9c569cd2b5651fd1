// Stand-in for Unity's UnityEngine.SleepTimeout (the engine is not here): screen dimming settings.
namespace UnityEngine
{
    /// <summary>Screen dimming settings.</summary>
    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }
}

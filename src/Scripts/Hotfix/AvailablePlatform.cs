namespace Scripts.Hotfix
{
    /// <summary>The kinds of device the app runs on.</summary>
    public enum SupportPlatform
    {
        PC,
        Mobile,
    }

    /// <summary>The device kind the app runs on now.</summary>
    public static class AvailablePlatform
    {
        public static SupportPlatform currningPlatform =
            UnityEngine.Application.isMobilePlatform ? SupportPlatform.Mobile : SupportPlatform.PC;
    }
}

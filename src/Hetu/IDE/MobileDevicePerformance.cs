namespace Hetu.IDE
{
    /// <summary>
    /// The creation engine's quality levels of a device, as the quality detector
    /// (CreationQualitySettings.QualityDetector) numbers them.
    /// </summary>
    public static class MobileDevicePerformance
    {
        /// <summary>The lowest level, for low-end devices (learning pads, older computers).</summary>
        public const int BasicQuality = 0;
    }
}

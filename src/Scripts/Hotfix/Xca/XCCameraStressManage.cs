namespace Scripts.Hotfix.Xca
{
    /// <summary>
    /// How hard the cameras of a 3D scene may work.
    /// </summary>
    public static class XCCameraStressManage
    {
        /// <summary>Whether the cameras render in the ultra mode.</summary>
        public static bool IsUltraRenderingMode { get; set; }
    }
}

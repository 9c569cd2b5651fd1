namespace Scripts.Hotfix
{
    /// <summary>
    /// Keys under which the Python IDE begins and ends a capture of its web views
    /// (UIUtil.BeginCaptureWebView / EndCaptureWebView), one per kind of capture.
    /// </summary>
    public enum PyCaptureType
    {
        /// <summary>The screenshot saved with an exported Python file.</summary>
        PyFileScreenShoot,
    }
}

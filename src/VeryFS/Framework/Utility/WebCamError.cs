namespace VeryFS.Framework.Utility
{
    /// <summary>How starting or running the camera went.</summary>
    public enum WebCamError
    {
        None,
        Success,
        PermissionRequested,
        NoWebCamFound,
        WebCamNameNoFind,
        WebCamStopped,
        WebCamNotify,
        Timeout,
        UnknowError,
    }
}

namespace Scripts.Hotfix
{
    /// <summary>
    /// How bad a tracked event went, as the event result of
    /// <see cref="AppProxy.BuildTrackU3DData(string, string, int)"/> (0 is a success, a failure is -1).
    /// </summary>
    public enum ErrorLevel
    {
        ERROR = -1,
    }
}

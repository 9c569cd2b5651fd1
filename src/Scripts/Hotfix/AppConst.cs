namespace Scripts.Hotfix
{
    /// <summary>App-wide notification names of the IDE windows.</summary>
    public static class AppConst
    {
        /// <summary>A window's AI controller info changed (body: WindowControllerInfo).</summary>
        public const string EventControllerInfo = "EventControllerInfo";
    }
}

namespace Scripts.Hotfix
{
    /// <summary>The device's settings (see <see cref="APP.settingModel"/>).</summary>
    public class AppSettingModel
    {
        /// <summary>The device's id, as the engine reports it.</summary>
        public string DeviceId
        {
            get { return UnityEngine.SystemInfo.deviceUniqueIdentifier; }
        }
    }
}

namespace Scripts.Hotfix
{
    /// <summary>The app's global models, one of each for the whole run.</summary>
    public static class APP
    {
        /// <summary>What the player (the app run) knows about itself and the ad campaign.</summary>
        public static readonly AppPlayerInfo playerInfo = new AppPlayerInfo();

        /// <summary>The device's settings.</summary>
        public static readonly AppSettingModel settingModel = new AppSettingModel();

        /// <summary>The code-download entries for hardware boards.</summary>
        public static readonly HardwareModel hardwareModel = new HardwareModel();

        /// <summary>What the screens currently show.</summary>
        public static readonly AppUIModel uIModel = new AppUIModel();

        /// <summary>Uploads to the storage service.</summary>
        public static readonly ALiYunHelper aLiYunHelper = new ALiYunHelper();

        /// <summary>The folder the app keeps its downloaded (native) cache in.</summary>
        public static string NativeCacheRoot
        {
            get { return UnityEngine.Application.persistentDataPath; }
        }
    }
}

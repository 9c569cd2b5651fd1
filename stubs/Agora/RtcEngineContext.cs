// Stand-in for the Agora RTC SDK's Agora.Rtc.RtcEngineContext (the SDK is not here).
namespace Agora.Rtc
{
    /// <summary>The settings the engine is initialised with.</summary>
    public class RtcEngineContext
    {
        public string appId;
        public ulong context;
        public CHANNEL_PROFILE_TYPE channelProfile;
        public string license;
        public AUDIO_SCENARIO_TYPE audioScenario;
        public AREA_CODE areaCode;
        public LogConfig logConfig;
        public Optional<THREAD_PRIORITY_TYPE> threadPriority;
        public bool useExternalEglContext;
        public bool domainLimit;
        public bool autoRegisterAgoraExtensions;

        public RtcEngineContext()
        {
        }

        public RtcEngineContext(string appId, ulong context, CHANNEL_PROFILE_TYPE channelProfile, string license = "",
            AUDIO_SCENARIO_TYPE audioScenario = AUDIO_SCENARIO_TYPE.AUDIO_SCENARIO_DEFAULT, AREA_CODE areaCode = AREA_CODE.AREA_CODE_GLOB,
            LogConfig logConfig = null, Optional<THREAD_PRIORITY_TYPE> threadPriority = null, bool useExternalEglContext = false,
            bool domainLimit = false, bool autoRegisterAgoraExtensions = true)
        {
            this.appId = appId;
            this.context = context;
            this.channelProfile = channelProfile;
            this.license = license;
            this.audioScenario = audioScenario;
            this.areaCode = areaCode;
            this.logConfig = logConfig ?? new LogConfig();
            this.threadPriority = threadPriority ?? new Optional<THREAD_PRIORITY_TYPE>();
            this.useExternalEglContext = useExternalEglContext;
            this.domainLimit = domainLimit;
            this.autoRegisterAgoraExtensions = autoRegisterAgoraExtensions;
        }
    }
}

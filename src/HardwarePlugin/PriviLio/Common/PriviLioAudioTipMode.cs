namespace HardwarePlugin.PriviLio.Common
{
    /// <summary>
    /// 音频提示模式。
    /// </summary>
    public enum PriviLioAudioTipMode
    {
        /// <summary>
        /// 录音模式
        /// </summary>
        Record,

        /// <summary>
        /// 播放模式
        /// </summary>
        Play
    }
}

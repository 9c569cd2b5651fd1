using LitJson;
using Scripts.Application;
using ScratchIDE.Proxy;

namespace Scripts.Hotfix
{
    /// <summary>The hardware board's connection state, as the C++ IDE's registration asks it.</summary>
    public partial class AppProxy
    {

        /// <summary>Whether a hardware board is connected now.</summary>
        public bool IsActive()
        {
            return HardwareManager.Instance != null && HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Connected;
        }
    }
}

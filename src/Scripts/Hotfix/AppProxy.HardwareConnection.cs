using LitJson;
using Scripts.Application;
using ScratchIDE.Proxy;

namespace Scripts.Hotfix
{
    /// <summary>What the C++ IDE's registration asks of the app: the user type, forwarded commands, hardware state.</summary>
    public partial class AppProxy
    {

        /// <summary>Whether a hardware board is connected now.</summary>
        public bool IsActive()
        {
            return HardwareManager.Instance != null && HardwareManager.Instance.HardwareStatus == HardwareStatusEnum.Connected;
        }
    }
}

using Dravilix.Morton3D.Player;
using Newtonsoft.Json;
using VeryFS.Framework.App;
using Object = System.Object;

namespace Scripts.Hotfix
{
    /// <summary>
    /// CPPNew通用数据
    /// 用于 CPP、Python、Offical的动态传入、全屏预览等小节状态表记
    /// 以及小节指令下发使用的共通数据结构
    /// </summary>
    public class CPPNewHardwareCommonInfo: CPPNewCommonInfo
    {
        /// <summary>
        /// python的代码的运行模式 下载模式或者立即执行模式
        /// </summary>
        public PythonCodeRunMode codeRunMode = PythonCodeRunMode.DOWNLOAD;
        // 最小版本号
        public string minVersion = "";
        // 预制件的地址
        public string preFileUrl = "";
        // 预制件的名称
        public string preFileUrlName = "";
    }
}

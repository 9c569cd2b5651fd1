using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 用于保存一些十分重要的检视项，回头反向定义到unity上，一旦客户端不同步或者异常就能检查到
    /// </summary>
    public static partial class GlobalDefine
    {
        /// <summary>Phone country code used when none is chosen (China).</summary>
        public const string DEFAULT_COUNTRY_CODE = "86";

        /// <summary>
        /// HT聊天的平台
        /// </summary>
        public static string HTPlatform = "u3dProgramMortonWindows";
        /// <summary>
        /// These are static fields, not consts, so they can be changed at run time. Code that runs
        /// earlier reads the default value.
        /// </summary>
        public static bool UseUniversal = true;            //是否使用UI通用版 由hotupdate更新 请勿修改
        public static bool isEnableCppLocalCompilation = false;   // 是否启用 C++ 本地编译
        public static bool isRemoveLoading = false;   // 是否启动去掉loading 界面
        public static bool isUseNewJsLogic = false;   // 是否启动新js 逻辑 start stop pause和坐标保存显示
        /// <summary>
        /// Set once from Application.isMobilePlatform when the class is first used: true on mobile,
        /// false elsewhere, unless it is reassigned later.
        /// </summary>
        public static bool EnableDiyKeyboardEventLayer = UnityEngine.Application.isMobilePlatform;       // 启用DIY键盘事件层 移动端默认开启
        public static bool isCppJsCCReplaceScratchJudging = true;   // 是否启用C++ js图形化课判断系统替换scratch课判定系统 线上逻辑
        public static bool IsUseNewLoading = true;
        public static bool ReplacePBWebview = true;   // 是否启用C++图形化课使用的WebView
        public static bool SendStartupResult = true;
        public static bool EnableDeviceReport = true;   // 是否启用设备收集功能

    }
}

using System;

namespace HardwarePlugin.PriviLio.Common
{
    /// <summary>
    /// PriviLio 日志工具
    /// 提供统一的时间戳和 TAG 前缀
    /// </summary>
    public static class PriviLioLog
    {
        /// <summary>
        /// PriviLio 日志 TAG，带距启动的毫秒数
        /// 格式: [12345ms] [PriviLio]
        /// </summary>
        public static string Tag => $"[{ElapsedMs}ms] [PriviLio]";

        /// <summary>
        /// 应用启动参考时间
        /// </summary>
        private static readonly DateTime AppStart = DateTime.Now;

        /// <summary>
        /// 当前距启动的毫秒数
        /// </summary>
        private static long ElapsedMs => (long)(DateTime.Now - AppStart).TotalMilliseconds;
    }
}

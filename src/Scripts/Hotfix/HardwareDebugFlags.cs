namespace Scripts.Hotfix
{
    /// <summary>
    /// 硬件排错插件联调开关（集中管理）
    ///
    /// ============================================================
    /// 使用前提：本文件仅允许在「真机排错 / 内网联调」阶段修改。
    /// 联调完成后，全部开关必须恢复为 false 再提交——
    /// 这正式是"上线前必须全部置 false"的硬约束。
    /// ============================================================
    /// </summary>
    public static class HardwareDebugFlags
    {
        /// <summary>
        /// 开关一：固定 IDE 完整 URL（WebView 临时联调）
        /// 用于内网 IDE 联调，跳过 scratchHtmlUrlTest 等默认兜底拼接逻辑。
        /// 目前仅 ScratchMakeProcedure.ReloadWebView → GetFullIdeUrl 使用。
        /// </summary>
        public static bool UseDebugIdeUrl = false;

        /// <summary>
        /// 联调期完整 IDE URL
        /// </summary>
        public const string DebugIdeFullUrl = "http://203.0.113.10:8080/ide";

        /// <summary>
        /// 开关二：本地调试配置（硬件排错插件联调）
        /// 总开关。为 false 时走线上后端/llm-injection 接口拉 App 镜像品牌配置（保持原逻辑）；
        /// 为 true 时从本地 LocalDebugConfig 字符串加载 HardwareMakeProcedure 的品牌配置，
        /// 用于在未上架 App 镜像的情况下做硬件排错联调。
        /// </summary>
        public static bool UseLocalDebugConfig = false;

        /// <summary>
        /// 本地调试配置字符串。UseLocalDebugConfig=true 时用作 webAppConfig 来源。
        /// 注意：当前硬件插件的 SnObfuscator.reverse 解码逻辑有两个独立 bug，
        /// 线上真实 encData 能通过，但此处人手写的可读 JSON 无法被识别，
        /// 所以本场景下解码会失败。如需跑完整链路，请先修 SnObfuscator 再启用。
        /// </summary>
        public const string LocalDebugConfig = "{\"templates\":{\"t1\":{\"desc\":\"L1默认场景\",\"moduleId\":\"galnodor\",\"supportShake\":true,\"components\":{\"remote\":true,\"buttonGuide\":true}},\"t2\":{\"desc\":\"L2默认场景\",\"moduleId\":\"lordazo\",\"supportShake\":false,\"components\":{\"colorBlocks\":\"both\",\"remote\":true,\"buttonGuide\":true}}},\"questions\":[{\"questionId\":93865,\"ref\":\"t1\"},{\"questionId\":93940,\"ref\":\"t1\"},{\"questionId\":93961,\"ref\":\"t1\"},{\"questionId\":94078,\"ref\":\"t1\"},{\"questionId\":94081,\"ref\":\"t1\"},{\"questionId\":94083,\"ref\":\"t1\"},{\"questionId\":94084,\"ref\":\"t1\"},{\"questionId\":94086,\"ref\":\"t1\"},{\"questionId\":94092,\"ref\":\"t1\"},{\"questionId\":94097,\"ref\":\"t1\"},{\"questionId\":94098,\"ref\":\"t1\"},{\"questionId\":94423,\"ref\":\"t2\"},{\"questionId\":94426,\"ref\":\"t2\"},{\"questionId\":94427,\"ref\":\"t2\"},{\"questionId\":94428,\"ref\":\"t2\"}]}";
        /// <summary>
        /// 开关三：代码解析本地测试路径（IDE 沙盒代码解析测试）
        /// 仅作为入口是否可见的开关存在；真正使用时由 IDE 解析按钮弹出"手动输入/本地文件"弹窗，
        /// 手动输入优先级高于本地文件。本开关为 true 时会在「智能算法题」解析器入口
        /// 之上叠加显示「测试代码分析」按钮。
        /// 为 false 时维持原线上逻辑不变。
        /// </summary>
        public static bool UseTestCode = false;

        /// <summary>
        /// 开关三的本地测试代码文件路径。入口中文名为"测试代码分析"。
        /// </summary>
        public const string TestCodeLocalPath = "/Users/devuser/Downloads/main_assembled.py";
        /// <summary>
        /// 开关四：利用红外触碰传感器节点强制显示面板上的「模拟按键」实体按钮
        /// （ZMcvp.show_sn_btn，对应 SN 序列号后两位按钮）。
        /// 开启时按钮将始终显示，便于硬件排错联调；上线前必须置 false。
        /// </summary>
        public static bool ForceShowVirtualBtn = false;

        /// <summary>
        /// 任一联调开关处于开启状态（用于启动期告警）
        /// </summary>
        public static bool AnyEnabled =>
            UseDebugIdeUrl || UseLocalDebugConfig || ForceShowVirtualBtn
            || UseTestCode
            ;

        /// <summary>
        /// 启动期汇总：若存在开启的联调开关，输出错误级日志（不中断启动，便于排错），
        /// 提醒研发「上线前必须全关」。适合在入口流程最早处调用一次。
        /// </summary>
        public static void LogEnabledFlagsIfAny()
        {
            // AnyEnabled reads the four static fields each time it is evaluated, not once at load.
            // If a switch is changed at runtime after this call, nothing is logged again, so the
            // check only reflects the state at the moment it runs. A new switch added to this
            // class must also be added to AnyEnabled and to the message below, or it will never
            // trigger the warning.
            if (!AnyEnabled)
                return;

            // LogError only reports the switch values and then returns, so startup continues with
            // the debug behaviour active. The message lists every switch by name, including the
            // ones that are off, so the log shows exactly which ones must be reset to false.
            UnityEngine.Debug.LogError(
                "[HardwareDebugFlags] 检测到联调开关处于开启状态，上线前必须全部置 false！"
                + $" UseDebugIdeUrl={UseDebugIdeUrl},"
                + $" UseLocalDebugConfig={UseLocalDebugConfig},"
                + $" ForceShowVirtualBtn={ForceShowVirtualBtn},"
                + $" UseTestCode={UseTestCode}"
            );
        }
    }
}
